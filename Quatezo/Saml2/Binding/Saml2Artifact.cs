/*
 * Adds a two-byte endpoint index to a SamlArtifact.
 */
using Quatezo.Saml;
using Quatezo.Saml.Binding;

namespace Quatezo.Saml2.Binding {
    public abstract class Saml2Artifact : SamlArtifact {
        private byte[] _endpointIndex;

        protected Saml2Artifact(byte[] type, byte[] index)
            : base(type) {
            _endpointIndex = index;
        }

        public byte[] EndpointIndex {
            get { return _endpointIndex; }
            // The setter accepts exactly two bytes and throws SamlException for any other length;
            // an index given to the constructor is stored without this check.
            set {
                if (value.Length != 2) {
                    throw new SamlException(
                    SamlExceptionStatus.ArtifactEndPointIndexLengthIsInvalid);
                }
                _endpointIndex = value;
            }
        }
    }
}

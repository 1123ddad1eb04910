using Quatezo.Saml.Binding;

namespace Quatezo.Saml1.Binding
{
    /// <summary>
    /// The SAML 1.1 artifact of type 0x0001: the 20-byte SourceID of the issuer and a 20-byte AssertionHandle.
    /// </summary>
    public class Saml1ArtifactType0001 : SamlArtifact
    {
        private readonly byte[] _sourceId;
        private readonly byte[] _assertionHandle;

        public Saml1ArtifactType0001(byte[] sourceId, byte[] assertionHandle)
            : base(new byte[] { 0x00, 0x01 })
        {
            _sourceId = sourceId;
            _assertionHandle = assertionHandle;
        }

        public override byte[] RemainingArtifact
        {
            get
            {
                byte[] remaining = new byte[_sourceId.Length + _assertionHandle.Length];
                _sourceId.CopyTo(remaining, 0);
                _assertionHandle.CopyTo(remaining, _sourceId.Length);
                return remaining;
            }
        }
    }
}

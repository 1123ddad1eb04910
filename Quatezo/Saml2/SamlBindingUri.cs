/*
 * Holds the SAML 2.0 binding identifiers as string constants and converts between them and the
 * SamlBinding enum in both directions. The two switches pair the same six members, so converting a
 * value one way and back returns the starting value.
 */
using Quatezo.Saml;

namespace Quatezo.Saml2
{
    public static class SamlBindingUri
    {
        /// <summary>
        /// These are const so UriToBinding can use them as constant patterns in its switch.
        /// </summary>
        public const string HttpArtifact = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Artifact";
        public const string HttpPost = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST";
        public const string HttpRedirect = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect";
        public const string Paos = "urn:oasis:names:tc:SAML:2.0:bindings:PAOS";
        public const string Soap = "urn:oasis:names:tc:SAML:2.0:bindings:SOAP";
        public const string Uri = "urn:oasis:names:tc:SAML:2.0:bindings:URI";

        /// <summary>
        /// Any SamlBinding value outside the six arms, such as a cast integer with no member,
        /// reaches the discard arm and throws a SamlException carrying InvalidBindingUri and the
        /// rejected value.
        /// </summary>
        public static string BindingToUri(SamlBinding binding)
        {
            return binding switch
            {
                SamlBinding.Soap => SamlBindingUri.Soap,
                SamlBinding.Paos => SamlBindingUri.Paos,
                SamlBinding.HttpRedirect => SamlBindingUri.HttpRedirect,
                SamlBinding.HttpPost => SamlBindingUri.HttpPost,
                SamlBinding.HttpArtifact => SamlBindingUri.HttpArtifact,
                SamlBinding.Uri => SamlBindingUri.Uri,
                _ => throw new SamlException(SamlExceptionStatus.InvalidBindingUri, binding)
            };
        }

        public static SamlBinding UriToBinding(string bindingUri)
        {
            // Matching is exact and case-sensitive with no trimming, so a URI with surrounding
            // spaces or different letter case throws; null also falls through to the throwing arm.
            return bindingUri switch
            {
                SamlBindingUri.Soap => SamlBinding.Soap,
                SamlBindingUri.Paos => SamlBinding.Paos,
                SamlBindingUri.HttpRedirect => SamlBinding.HttpRedirect,
                SamlBindingUri.HttpPost => SamlBinding.HttpPost,
                SamlBindingUri.HttpArtifact => SamlBinding.HttpArtifact,
                SamlBindingUri.Uri => SamlBinding.Uri,
                _ => throw new SamlException(SamlExceptionStatus.InvalidBindingUri, bindingUri)
            };
        }
    }
}

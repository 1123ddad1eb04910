/*
 * Forwards two redirect-binding calls to HttpBinding unchanged. One builds the query parameters
 * for a SAML message with relay state and a signing key. The other parses a redirect URL back into
 * the message XML.
 */
using System.Collections.Specialized;
using System.Security.Cryptography;
using System.Xml;

namespace Quatezo.Saml.Binding
{
    /// <summary>
    /// <see cref="HttpBinding"/> under the names the AuthnRequest uses.
    /// </summary>
    internal static class RedirectBindingUtil
    {
        /// <summary>
        /// Returns the parameters rather than a URL; UriUtil.Build joins such a collection to a
        /// URL.
        /// </summary>
        public static NameValueCollection RedirectUrl(string parameterName, XmlElement samlMessage, string relayState, AsymmetricAlgorithm key, string signatureAlgorithm)
        {
            return HttpBinding.CreateQueryParameters(parameterName, samlMessage, relayState, key, signatureAlgorithm);
        }

        public static XmlElement ParseRedirectUrlIntoXml(string redirectUrl, string parameterName, AsymmetricAlgorithm key, out string relayState, out string signature, out string signatureAlgorithm)
        {
            return HttpBinding.ParseQueryString(redirectUrl, parameterName, key, out relayState, out signatureAlgorithm, out signature);
        }
    }
}

using System.Collections.Specialized;

namespace Quatezo.Saml.Binding
{
    /// <summary>
    /// <see cref="SamlUtility.AppendQueryString"/> under the name the AuthnRequest uses.
    /// </summary>
    internal static class UriUtil
    {
        public static string Build(string url, NameValueCollection values) { return SamlUtility.AppendQueryString(url, values); }
    }
}

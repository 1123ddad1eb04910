using System.Web;

namespace Quatezo.Saml.Binding
{
    /// <summary>
    /// <see cref="SamlUtility.GetFormVariable"/> under the name the AuthnRequest uses.
    /// </summary>
    internal static class HttpPostBindingUtil
    {
        /// <summary>
        /// The form variable, null if missing or empty. The form collection has already URL-decoded it; decoding it
        /// again would turn the '+' of base 64 into spaces.
        /// </summary>
        public static string GetAndDecodeFormVariable(HttpRequest request, string name) { return SamlUtility.GetFormVariable(request, name); }
    }
}

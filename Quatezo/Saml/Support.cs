/*
 * Hands each call straight to a SamlUtility method under another name, holding no state. Two
 * members add a step of their own. The formatting TraceMessage overload builds its text with
 * string.Format before logging. ParseQueryString prepends a question mark when the input has none,
 * and its one-argument form always decodes.
 */
using System;
using System.Collections.Specialized;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Web;
using System.Xml;

namespace Quatezo.Saml
{
    /// <summary>
    /// <see cref="SamlUtility"/> under the names the binding and condition classes use.
    /// </summary>
    internal static class Support
    {
        public static void TraceMessage(string message) { SamlUtility.LogMessage(message); }

        public static void TraceMessage(string message, byte[] data) { SamlUtility.LogMessage(message, data); }

        /// <summary>
        /// string.Format throws FormatException before anything is logged if the format names an
        /// index beyond args.
        /// </summary>
        public static void TraceMessage(string format, params object[] args) { SamlUtility.LogMessage(string.Format(format, args)); }

        public static string ConstructQueryString(NameValueCollection values) { return SamlUtility.CreateQueryString(values); }

        public static string ConstructQueryString(NameValueCollection values, bool encodeUrl) { return SamlUtility.CreateQueryString(values, encodeUrl); }

        public static NameValueCollection ParseQueryString(string queryString) { return ParseQueryString(queryString, true); }

        /// <summary>
        /// Parses a URL or a bare query string.
        /// </summary>
        public static NameValueCollection ParseQueryString(string queryString, bool decodeUrl)
        {
            // A null queryString throws at IndexOf. For example, "a=1&b=2" becomes "?a=1&b=2",
            // while "host/p?a=1" passes unchanged. Any '?' anywhere, even inside a value, stops
            // the prefix.
            return SamlUtility.ParseQueryString(queryString.IndexOf('?') < 0 ? "?" + queryString : queryString, decodeUrl);
        }

        public static DateTime StringToDate(string dateTime) { return SamlUtility.ConvertToDateTime(dateTime); }

        public static string DateToString(DateTime dateTime) { return SamlUtility.ConvertToString(dateTime); }

        public static KeyInfo HackGetKeyInfo(XmlElement xmlElement) { return SamlUtility.GetKeyInfo(xmlElement); }

        public static X509Certificate2 HackGetCertificate(XmlElement xmlElement) { return SamlUtility.GetCertificate(xmlElement); }

        public static void Redirect(HttpResponse response, string url, NameValueCollection values) { SamlUtility.RedirectBrowser(response, url, values); }

        public static string GetQueryParameter(HttpRequest request, string name) { return SamlUtility.GetQueryStringValue(request, name); }

        public static string GetFormParameter(HttpRequest request, string name) { return SamlUtility.GetFormVariable(request, name); }
    }
}

using System;
using System.Xml;

namespace Quatezo.Saml
{
    /// <summary>
    /// <see cref="SamlUtility"/> under the names the assertion, request and response classes use.
    /// </summary>
    internal static class Tools
    {
        public static void SamlTrace(string message) { SamlUtility.LogMessage(message); }

        public static void SamlTrace(string format, params object[] args) { SamlUtility.LogMessage(string.Format(format, args)); }

        public static DateTime FromSamlDateStringToDateTime(string dateTime) { return SamlUtility.ConvertToDateTime(dateTime); }

        public static string FromDateTimeToSamlDateString(DateTime dateTime) { return SamlUtility.ConvertToString(dateTime); }

        public static XmlElement StringToXmlElement(string xmlString) { return SamlUtility.CreateXmlElement(xmlString); }

        public static XmlElement MakeXmlElement(XmlElement xmlElement) { return SamlUtility.NormalizeXml(xmlElement); }

        /// <summary>
        /// Whether the element's parent is an element in no namespace.
        /// </summary>
        public static bool HasParentWithoutNamespace(XmlElement xmlElement)
        {
            XmlElement parent = xmlElement.ParentNode as XmlElement;
            return parent != null && string.IsNullOrEmpty(parent.NamespaceURI);
        }
    }
}

/*
 * Holds an authentication context class reference URI, either given directly or read from the
 * element's trimmed text. It is written back as a saml:AuthnContextClassRef element whose only
 * child is that text.
 */
using System.Xml;
using Quatezo.Saml;

namespace Quatezo.Saml2 {
    /// <summary>
    /// Holds the URI of an authentication context class reference, the element's text.
    /// </summary>
    public class AuthnContextClassRef : SamlObject {
        private string _uri;

        public AuthnContextClassRef(string uri)
            : base(null) {
            _uri = uri;
        }

        public AuthnContextClassRef(XmlElement xmlElement)
            : base(xmlElement) {
            if (!IsValid(xmlElement)) {
                throw new SamlException("The XML is not an AuthnContextClassRef.");
            }
            // Trimming drops leading and trailing white space, for example around a URI placed on
            // its own indented line.
            _uri = xmlElement.InnerText.Trim();
        }

        public string Uri {
            get { return _uri; }
            // The URI can be changed after parsing, and GetXml always writes the current value.
            set { _uri = value; }
        }

        public static bool IsValid(XmlElement xmlElement) {
            return xmlElement.LocalName.Equals("AuthnContextClassRef") &&
                xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:assertion");
        }

        public override XmlElement GetXml(XmlDocument xmlDocument) {
            XmlElement xmlElement = xmlDocument.CreateElement(
                "saml", "AuthnContextClassRef", "urn:oasis:names:tc:SAML:2.0:assertion");
            xmlElement.AppendChild(xmlDocument.CreateTextNode(_uri));
            return xmlElement;
        }
    }
}

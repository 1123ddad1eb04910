/*
 * Reads a SAML 2.0 saml:Action from XML into a namespace and value pair, both editable through
 * properties, and writes them back as a new saml:Action element.
 */
using System.Xml;
using Quatezo.Saml;

namespace Quatezo.Saml2 {
    /// <summary>
    /// The saml:Action element: the action's text and the namespace it belongs to.
    /// </summary>
    public class Action : SamlObject {
        private string _namespace;
        private string _value;

        public Action(XmlElement xmlElement) : base(xmlElement) {
            if (!IsValid(xmlElement)) {
                throw new SamlException("The XML is not an Action.");
            }
            // GetAttribute returns an empty string when Namespace is absent, so the field is empty
            // rather than null; both the namespace and the text are trimmed.
            _namespace = xmlElement.GetAttribute("Namespace").Trim();
            _value = xmlElement.InnerText.Trim();
        }

        public string Namespace {
            get { return _namespace; }
            set { _namespace = value; }
        }

        public string Value {
            get { return _value; }
            set { _value = value; }
        }

        public static bool IsValid(XmlElement xmlElement) {
            return xmlElement.LocalName.Equals("Action") &&
                xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:assertion");
        }

        public override XmlElement GetXml(XmlDocument xmlDocument) {
            XmlElement xmlElement = xmlDocument.CreateElement(
                "saml", "Action", "urn:oasis:names:tc:SAML:2.0:assertion");
            xmlElement.SetAttribute("Namespace", _namespace);
            // The value goes in as a text node, so markup characters in it are escaped on output.
            xmlElement.AppendChild(xmlDocument.CreateTextNode(_value));
            return xmlElement;
        }
    }
}

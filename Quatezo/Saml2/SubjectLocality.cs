/*
 * Reads and writes saml:SubjectLocality, an element with two optional attributes and no children.
 * Attribute values are trimmed when read. On write, an attribute is emitted only when its value is
 * neither null nor empty.
 */
using System.Xml;
using Quatezo.Saml;

namespace Quatezo.Saml2 {
    /// <summary>
    /// The saml:SubjectLocality element: the address and DNS name of the authenticated system.
    /// </summary>
    public class SubjectLocality : SamlObject {
        private string _address;
        private string _dnsName;

        public SubjectLocality(XmlElement xmlElement) : base(xmlElement) {
            if (!IsValid(xmlElement)) {
                throw new SamlException("The XML is not a SubjectLocality.");
            }
            // An absent attribute leaves its field null. A whitespace-only value trims to empty,
            // and GetXml then drops it.
            if (xmlElement.HasAttribute("Address")) {
                _address = xmlElement.GetAttribute("Address").Trim();
            }
            if (xmlElement.HasAttribute("DNSName")) {
                _dnsName = xmlElement.GetAttribute("DNSName").Trim();
            }
        }

        public string Address {
            get { return _address; }
            set { _address = value; }
        }

        public string DnsName {
            get { return _dnsName; }
            set { _dnsName = value; }
        }

        public static bool IsValid(XmlElement xmlElement) {
            // As in the other SAML classes, only local name and namespace are checked, not the
            // prefix.
            return xmlElement.LocalName.Equals("SubjectLocality") &&
                xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:assertion");
        }

        public override XmlElement GetXml(XmlDocument xmlDocument) {
            XmlElement xmlElement = xmlDocument.CreateElement(
                "saml", "SubjectLocality", "urn:oasis:names:tc:SAML:2.0:assertion");
            // Setting Address to null or an empty string through the property removes the
            // attribute from the output.
            if (!string.IsNullOrEmpty(_address)) {
                xmlElement.SetAttribute("Address", _address);
            }
            if (!string.IsNullOrEmpty(_dnsName)) {
                xmlElement.SetAttribute("DNSName", _dnsName);
            }
            return xmlElement;
        }
    }
}

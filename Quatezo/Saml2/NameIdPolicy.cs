/*
 * Holds a NameIDPolicy and converts it to and from XML. The XML constructor checks the element
 * name, then copies any Format, SPNameQualifier and AllowCreate attributes, trimming them. Absent
 * attributes leave the fields at null or false. GetXml writes Format and SPNameQualifier only when
 * they are non-empty, but always writes AllowCreate. So a policy read without that attribute comes
 * back out with AllowCreate="false".
 */
using System.Xml;
using Quatezo.Saml;

namespace Quatezo.Saml2 {
    /// <summary>
    /// The samlp:NameIDPolicy element of an AuthnRequest: the name identifier format asked for, the
    /// SP name qualifier and whether the identity provider may create a new identifier.
    /// </summary>
    public class NameIdPolicy : SamlObject {
        private bool _allowCreate;
        private string _format;
        private string _spNameQualifier;

        public NameIdPolicy() : base(null) {
        }

        public NameIdPolicy(string format, string spNameQualifier, bool allowCreate) : base(null) {
            _format = format;
            _spNameQualifier = spNameQualifier;
            _allowCreate = allowCreate;
        }

        public NameIdPolicy(XmlElement xmlElement) : base(xmlElement) {
            if (!IsValid(xmlElement)) {
                throw new SamlException("The XML is not a NameIDPolicy.");
            }
            // Each attribute is read only if it is present, so the empty string GetAttribute
            // returns for a missing one never reaches the fields.
            if (xmlElement.HasAttribute("Format")) {
                _format = xmlElement.GetAttribute("Format").Trim();
            }
            if (xmlElement.HasAttribute("SPNameQualifier")) {
                _spNameQualifier = xmlElement.GetAttribute("SPNameQualifier").Trim();
            }
            if (xmlElement.HasAttribute("AllowCreate")) {
                // The text is trimmed before ConversionUtil.ParseBoolean turns it into the flag.
                _allowCreate = ConversionUtil.ParseBoolean(xmlElement.GetAttribute("AllowCreate").Trim());
            }
        }

        public bool AllowCreate {
            get { return _allowCreate; }
            set { _allowCreate = value; }
        }

        public string Format {
            get { return _format; }
            set { _format = value; }
        }

        public string SpNameQualifier {
            get { return _spNameQualifier; }
            set { _spNameQualifier = value; }
        }

        public static bool IsValid(XmlElement xmlElement) {
            return xmlElement.LocalName.Equals("NameIDPolicy") &&
                xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:protocol");
        }

        public override XmlElement GetXml(XmlDocument xmlDocument) {
            XmlElement xmlElement = xmlDocument.CreateElement(
                "samlp", "NameIDPolicy", "urn:oasis:names:tc:SAML:2.0:protocol");
            // An empty string counts the same as null, so a Format set to "" is not written at
            // all.
            if (!string.IsNullOrEmpty(_format)) {
                xmlElement.SetAttribute("Format", _format);
            }
            if (!string.IsNullOrEmpty(_spNameQualifier)) {
                xmlElement.SetAttribute("SPNameQualifier", _spNameQualifier);
            }
            // AllowCreate has no unset state here: false is written out explicitly rather than
            // left off.
            xmlElement.SetAttribute("AllowCreate", _allowCreate ? "true" : "false");
            return xmlElement;
        }
    }
}

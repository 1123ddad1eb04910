/*
 * Models a samlp:IDPEntry with a ProviderID and optional Name and Loc attributes. Values are
 * trimmed when read and written back as attributes on a new element. Name and Loc are written only
 * when non-empty, so an entry read without them comes back out without them.
 */
using System.Xml;
using Quatezo.Saml;

namespace Quatezo.Saml2 {
    /// <summary>
    /// The samlp:IDPEntry element of an IDPList: an identity provider's ID, name and location.
    /// </summary>
    public class IdpEntry : SamlObject {
        private string _loc;
        private string _name;
        private string _providerId;

        public IdpEntry(string providerId, string name, string loc) : base(null) {
            _providerId = providerId;
            _name = name;
            _loc = loc;
        }

        public IdpEntry(XmlElement xmlElement) : base(xmlElement) {
            if (!IsValid(xmlElement)) {
                throw new SamlException("The XML is not an IDPEntry.");
            }
            // GetAttribute returns an empty string when ProviderID is missing. The ID is then
            // empty, not null, and GetXml writes an empty ProviderID attribute.
            _providerId = xmlElement.GetAttribute("ProviderID").Trim();
            // HasAttribute leaves an absent Name null, which differs from an empty one when read
            // through the property; GetXml treats null and empty the same way.
            if (xmlElement.HasAttribute("Name")) {
                _name = xmlElement.GetAttribute("Name").Trim();
            }
            if (xmlElement.HasAttribute("Loc")) {
                _loc = xmlElement.GetAttribute("Loc").Trim();
            }
        }

        public string Loc {
            get { return _loc; }
            set { _loc = value; }
        }

        public string Name {
            get { return _name; }
            set { _name = value; }
        }

        public string ProviderId {
            get { return _providerId; }
            set { _providerId = value; }
        }

        public static bool IsValid(XmlElement xmlElement) {
            return xmlElement.LocalName.Equals("IDPEntry") &&
                xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:protocol");
        }

        public override XmlElement GetXml(XmlDocument xmlDocument) {
            XmlElement xmlElement = xmlDocument.CreateElement(
                "samlp", "IDPEntry", "urn:oasis:names:tc:SAML:2.0:protocol");
            xmlElement.SetAttribute("ProviderID", _providerId);
            if (!string.IsNullOrEmpty(_name)) {
                xmlElement.SetAttribute("Name", _name);
            }
            if (!string.IsNullOrEmpty(_loc)) {
                xmlElement.SetAttribute("Loc", _loc);
            }
            return xmlElement;
        }
    }
}

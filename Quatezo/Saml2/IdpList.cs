/*
 * Models a samlp:IDPList. Its IDPEntry children become IdpEntry objects in document order, and a
 * GetComplete child becomes a trimmed string. GetXml writes the entries first and then
 * GetComplete, so GetComplete ends up last wherever it sat in the source. Any other child elements
 * are dropped.
 */
using System.Collections.Generic;
using System.Xml;
using Quatezo.Saml;

namespace Quatezo.Saml2 {
    /// <summary>
    /// The samlp:IDPList element of a Scoping: the identity providers, and where the complete list
    /// can be had (GetComplete).
    /// </summary>
    public class IdpList : SamlObject {
        private string _getComplete;
        /// <summary>
        /// IdpEntries returns this list itself, so callers add or remove entries by changing it.
        /// </summary>
        private readonly IList<IdpEntry> _idpEntries = new List<IdpEntry>();

        public IdpList() : base(null) {
        }

        public IdpList(XmlElement xmlElement) : base(xmlElement) {
            if (!IsValid(xmlElement)) {
                throw new SamlException("The XML is not an IDPList.");
            }
            foreach (XmlNode xmlNode in xmlElement.ChildNodes) {
                if (xmlNode is XmlElement) {
                    XmlElement childXmlElement = (XmlElement) xmlNode;
                    if (IdpEntry.IsValid(childXmlElement)) {
                        _idpEntries.Add(new IdpEntry(childXmlElement));
                    }
                    else if (childXmlElement.LocalName.Equals("GetComplete") &&
                        childXmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:protocol")) {
                        // If more than one GetComplete appears, the last one read wins.
                        _getComplete = childXmlElement.InnerText.Trim();
                    }
                }
            }
        }

        public string GetComplete {
            get { return _getComplete; }
            set { _getComplete = value; }
        }

        public IList<IdpEntry> IdpEntries {
            get { return _idpEntries; }
        }

        public static bool IsValid(XmlElement xmlElement) {
            return xmlElement.LocalName.Equals("IDPList") &&
                xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:protocol");
        }

        public override XmlElement GetXml(XmlDocument xmlDocument) {
            XmlElement xmlElement = xmlDocument.CreateElement(
                "samlp", "IDPList", "urn:oasis:names:tc:SAML:2.0:protocol");
            foreach (IdpEntry idpEntry in _idpEntries) {
                xmlElement.AppendChild(idpEntry.GetXml(xmlDocument));
            }
            // A null or empty value writes no GetComplete element. For example, whitespace-only
            // text trims to "" and is left out.
            if (!string.IsNullOrEmpty(_getComplete)) {
                XmlElement getCompleteElement = xmlDocument.CreateElement(
                    "samlp", "GetComplete", "urn:oasis:names:tc:SAML:2.0:protocol");
                getCompleteElement.AppendChild(xmlDocument.CreateTextNode(_getComplete));
                xmlElement.AppendChild(getCompleteElement);
            }
            return xmlElement;
        }
    }
}

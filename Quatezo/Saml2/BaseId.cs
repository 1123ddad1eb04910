/*
 * Holds the two optional qualifier attributes of a SAML 2.0 BaseID element. An instance is built
 * either from values or from an existing element that IsValid accepts, and GetXml writes it back.
 */
using System.Xml;
using Quatezo.Saml;

namespace Quatezo.Saml2 {
    public class BaseId : SamlObject {
        private string _nameQualifier;
        private string _spNameQualifier;

        #region Constructors

        public BaseId() : base(null) {
            
        }

        /// <summary>
        /// Attribute values are stored exactly as read, without trimming.
        /// </summary>
        public BaseId(XmlElement xmlElement) : base(xmlElement) {
            if (!IsValid(xmlElement)) {
                throw new SamlException(
                    SamlExceptionStatus.XmlIsNotABaseId);
            }
            if (xmlElement.HasAttribute("NameQualifier")) {
                _nameQualifier = xmlElement.GetAttribute("NameQualifier");
            }
            if (xmlElement.HasAttribute("SPNameQualifier")) {
                _spNameQualifier = xmlElement.GetAttribute("SPNameQualifier");
            }
        }

        /// <summary>
        /// Either argument may be null; GetXml then leaves that attribute out.
        /// </summary>
        public BaseId(string nameQualifier, string spNameQualifier)
            : base(null) {
            _nameQualifier = nameQualifier;
            _spNameQualifier = spNameQualifier;
        }

        #endregion

        #region Methods

        public static bool IsValid(XmlElement xmlElement) {
            // The XML name is BaseID, with upper-case ID, while the class and property names use
            // Id.
            return xmlElement.LocalName.Equals("BaseID") &&
                xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:assertion");
        }

        public override XmlElement GetXml(XmlDocument xmlDocument) {
            XmlElement xmlElement = xmlDocument.CreateElement(
                "saml", "BaseID", "urn:oasis:names:tc:SAML:2.0:assertion");
            // Null and empty are treated alike: NameQualifier="" read from XML is not written
            // back, and if both values are empty the element has no attributes.
            if (!string.IsNullOrEmpty(_nameQualifier)) {
                xmlElement.SetAttribute("NameQualifier", _nameQualifier);
            }
            if (!string.IsNullOrEmpty(_spNameQualifier)) {
                xmlElement.SetAttribute("SPNameQualifier", _spNameQualifier);
            }

            return xmlElement;
        }

        #endregion

        #region Properties

        public string NameQualifier {
            get { return _nameQualifier; }
            set { _nameQualifier = value; }
        }

        public string SpNameQualifier {
            get { return _spNameQualifier; }
            set { _spNameQualifier = value; }
        }

        #endregion
    }
}

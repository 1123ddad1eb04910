/*
 * Maps one SAML 2.0 assertion-namespace AuthnContextDeclRef element to a URI string and back. The
 * XmlElement constructor checks the element with IsValid and reads its text, and GetXml rebuilds
 * the element around the stored URI.
 */
using System.Xml;
using Quatezo.Saml;

namespace Quatezo.Saml2 {
    public class AuthnContextDeclRef : SamlObject {
        private string _uri;

        #region Constructors

        public AuthnContextDeclRef() : base(null) {
            
        }

        public AuthnContextDeclRef(string uri)
            : base(null) {
                _uri = uri;
        }

        public AuthnContextDeclRef(XmlElement xmlElement)
            : base(xmlElement) {
                if (!IsValid(xmlElement)) {
                throw new SamlException(
                    SamlExceptionStatus.XmlIsNotAnAuthnContextDeclRef);
            }
            // The URI comes from the element's text content rather than an attribute, and it is
            // trimmed, so whitespace around it in the source is dropped.
            _uri = xmlElement.InnerText.Trim();
        }

        #endregion

        #region Properties

        public string Uri {
            get { return _uri; }
            set { _uri = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Only the local name and namespace are compared, so the element is accepted under any
        /// prefix.
        /// </summary>
        public static bool IsValid(XmlElement xmlElement) {
            return xmlElement.LocalName.Equals("AuthnContextDeclRef") &&
                xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:assertion");
        }

        public override XmlElement GetXml(XmlDocument xmlDocument) {
            XmlElement xmlElement = xmlDocument.CreateElement(
                "saml", "AuthnContextDeclRef", "urn:oasis:names:tc:SAML:2.0:assertion");
            xmlElement.AppendChild(xmlDocument.CreateTextNode(_uri));
            return xmlElement;
        }

        #endregion
    }
}

/*
 * Represents a SAML 2.0 protocol AuthnQuery, adding a session index and an optional requested
 * authentication context to what SubjectQuery holds. The XmlElement constructor lets the base read
 * the element first, then checks it with IsValid and pulls out its own attribute and child. GetXml
 * writes the same data back after UpdateXml. CreateSignedXml builds the XML once and keeps its
 * owner document, so later signing works on that one document.
 */
using System.Security.Cryptography.Xml;
using System.Xml;
using Quatezo.Saml;

namespace Quatezo.Saml2 {
    public class AuthnQuery : SubjectQuery {
        private RequestedAuthnContext _requestedAuthnContext;
        private string _sessionIndex;

        public AuthnQuery() {
            
        }

        public AuthnQuery(XmlElement xmlElement) : base(xmlElement) {
            if (!IsValid(xmlElement)) {
                throw new SamlException(
                    SamlExceptionStatus.XmlIsNotAnAuthenticationQuery);
            }
            if (xmlElement.HasAttribute("SessionIndex")) {
                _sessionIndex = xmlElement.GetAttribute("SessionIndex").Trim();
            }
            // Only RequestedAuthnContext children are recognized here and other elements are
            // skipped; if several appear, the last one wins.
            foreach (XmlNode xmlNode in xmlElement.ChildNodes) {
                if (xmlNode is XmlElement) {
                    XmlElement childXmlElement = (XmlElement) xmlNode;
                    if (RequestedAuthnContext.IsValid(childXmlElement)) {
                        _requestedAuthnContext = new RequestedAuthnContext(
                            childXmlElement);
                    }
                }
            }
        }

        /// <summary>
        /// _ownerDocument is filled only on the first call, from the element GetXml() returns;
        /// later calls reuse it rather than rebuilding the XML.
        /// </summary>
        protected override SignedXml CreateSignedXml() {
            if (_ownerDocument == null) {
                XmlElement xmlElement = GetXml();
                _ownerDocument = xmlElement.OwnerDocument;
            }
            return new SignedXmlWithAgnosticId(_ownerDocument);
        }

        public static bool IsValid(XmlElement xmlElement) {
            return xmlElement.LocalName.Equals("AuthnQuery") &&
                xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:protocol");
            
        }

        public override XmlElement GetXml(XmlDocument xmlDocument) {
            XmlElement xmlElement = xmlDocument.CreateElement(
                "samlp", "AuthnQuery", "urn:oasis:names:tc:SAML:2.0:protocol");
            UpdateXml(xmlElement);
            // A null or empty session index is left out rather than written as an empty attribute.
            if (!string.IsNullOrEmpty(_sessionIndex)) {
                xmlElement.SetAttribute("SessionIndex", _sessionIndex);
            }
            if (RequestedAuthnContext != null) {
                xmlElement.AppendChild(
                    RequestedAuthnContext.GetXml(xmlDocument));
            }
            return xmlElement;
        }

        #region Properties

        public RequestedAuthnContext RequestedAuthnContext {
            get { return _requestedAuthnContext; }
            set { _requestedAuthnContext = value; }
        }

        public string SessionIndex {
            get { return _sessionIndex; }
            set { _sessionIndex = value; }
        }

        #endregion
    }
}

/*
 * Models saml:AuthnContext with its class reference and declaration reference as typed objects,
 * which callers can replace through the setters. GetXml writes the class reference, then the
 * declaration reference, then every other child element of the element originally read, imported
 * unchanged. Children the class does not model are therefore carried through, though they may come
 * out in a different order than in the source. An instance made with the parameterless constructor
 * has no source element and writes only the two references.
 */
using System.Xml;
using Quatezo.Saml;

namespace Quatezo.Saml2 {
    /// <summary>
    /// The saml:AuthnContext element: class reference, declaration reference; other children
    /// (AuthnContextDecl, AuthenticatingAuthority) are kept as read.
    /// </summary>
    public class AuthnContext : SamlObject {
        private AuthnContextClassRef _authnContextClassRef;
        private AuthnContextDeclRef _authnContextDeclRef;
        private readonly XmlElement _element;

        public AuthnContext() : base(null) {
        }

        public AuthnContext(XmlElement xmlElement) : base(xmlElement) {
            if (!IsValid(xmlElement)) {
                throw new SamlException("The XML is not an AuthnContext.");
            }
            _element = xmlElement;
            // When several class or declaration references appear, each later one replaces the
            // earlier, so only the last of each kind is kept.
            foreach (XmlNode xmlNode in xmlElement.ChildNodes) {
                if (xmlNode is XmlElement) {
                    XmlElement childXmlElement = (XmlElement) xmlNode;
                    if (AuthnContextClassRef.IsValid(childXmlElement)) {
                        _authnContextClassRef = new AuthnContextClassRef(childXmlElement);
                    }
                    else if (AuthnContextDeclRef.IsValid(childXmlElement)) {
                        _authnContextDeclRef = new AuthnContextDeclRef(childXmlElement);
                    }
                }
            }
        }

        public AuthnContextClassRef AuthnContextClassRef {
            get { return _authnContextClassRef; }
            set { _authnContextClassRef = value; }
        }

        public AuthnContextDeclRef AuthnContextDeclRef {
            get { return _authnContextDeclRef; }
            set { _authnContextDeclRef = value; }
        }

        public static bool IsValid(XmlElement xmlElement) {
            return xmlElement.LocalName.Equals("AuthnContext") &&
                xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:assertion");
        }

        public override XmlElement GetXml(XmlDocument xmlDocument) {
            XmlElement xmlElement = xmlDocument.CreateElement(
                "saml", "AuthnContext", "urn:oasis:names:tc:SAML:2.0:assertion");
            if (_authnContextClassRef != null) {
                xmlElement.AppendChild(_authnContextClassRef.GetXml(xmlDocument));
            }
            if (_authnContextDeclRef != null) {
                xmlElement.AppendChild(_authnContextDeclRef.GetXml(xmlDocument));
            }
            // The filter below skips both reference kinds because they were already written from
            // the fields above. Without it they would appear twice, and a replaced reference would
            // be written alongside the old one.
            if (_element != null) {
                foreach (XmlNode xmlNode in _element.ChildNodes) {
                    if (xmlNode is XmlElement && !AuthnContextClassRef.IsValid((XmlElement) xmlNode)
                        && !AuthnContextDeclRef.IsValid((XmlElement) xmlNode)) {
                        xmlElement.AppendChild(xmlDocument.ImportNode(xmlNode, true));
                    }
                }
            }
            return xmlElement;
        }
    }
}

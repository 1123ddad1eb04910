/*
 * Models the RequestedAuthnContext element: a comparison keyword plus two lists of references.
 * Reading checks the element and keeps a trimmed Comparison if the attribute exists. It then sorts
 * the direct child elements into class references or declaration references, ignoring anything
 * else. Both lists are exposed directly, so callers add references by changing them. GetXml writes
 * Comparison only when it is non-empty, then all class references, then all declaration
 * references.
 */
using System.Collections.Generic;
using System.Xml;
using Quatezo.Saml;

namespace Quatezo.Saml2 {
    /// <summary>
    /// The samlp:RequestedAuthnContext element: the authentication context class or declaration
    /// references asked for, and how a match is judged (Comparison: exact, minimum, maximum, better).
    /// </summary>
    public class RequestedAuthnContext : SamlObject {
        /// <summary>
        /// These readonly lists keep references in the order they were read; the properties hand
        /// out these same instances.
        /// </summary>
        private readonly IList<AuthnContextClassRef> _authnContextClassRefs = new List<AuthnContextClassRef>();
        private readonly IList<AuthnContextDeclRef> _authnContextDeclRefs = new List<AuthnContextDeclRef>();
        /// <summary>
        /// This is null when not set, and stays null if the attribute is missing.
        /// </summary>
        private string _comparison;

        public RequestedAuthnContext() : base(null) {
        }

        public RequestedAuthnContext(XmlElement xmlElement) : base(xmlElement) {
            if (!IsValid(xmlElement)) {
                throw new SamlException("The XML is not a RequestedAuthnContext.");
            }
            if (xmlElement.HasAttribute("Comparison")) {
                _comparison = xmlElement.GetAttribute("Comparison").Trim();
            }
            // Each child is tested as a class reference first, so an element that passes both
            // tests is counted only as a class reference.
            foreach (XmlNode xmlNode in xmlElement.ChildNodes) {
                if (xmlNode is XmlElement) {
                    XmlElement childXmlElement = (XmlElement) xmlNode;
                    if (AuthnContextClassRef.IsValid(childXmlElement)) {
                        _authnContextClassRefs.Add(new AuthnContextClassRef(childXmlElement));
                    }
                    else if (AuthnContextDeclRef.IsValid(childXmlElement)) {
                        _authnContextDeclRefs.Add(new AuthnContextDeclRef(childXmlElement));
                    }
                }
            }
        }

        public IList<AuthnContextClassRef> AuthnContextClassRefs {
            get { return _authnContextClassRefs; }
        }

        public IList<AuthnContextDeclRef> AuthnContextDeclRefs {
            get { return _authnContextDeclRefs; }
        }

        public string Comparison {
            get { return _comparison; }
            set { _comparison = value; }
        }

        public static bool IsValid(XmlElement xmlElement) {
            return xmlElement.LocalName.Equals("RequestedAuthnContext") &&
                xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:protocol");
        }

        public override XmlElement GetXml(XmlDocument xmlDocument) {
            XmlElement xmlElement = xmlDocument.CreateElement(
                "samlp", "RequestedAuthnContext", "urn:oasis:names:tc:SAML:2.0:protocol");
            if (!string.IsNullOrEmpty(_comparison)) {
                xmlElement.SetAttribute("Comparison", _comparison);
            }
            // The schema allows class references or declaration references, not both.
            foreach (AuthnContextClassRef authnContextClassRef in _authnContextClassRefs) {
                xmlElement.AppendChild(authnContextClassRef.GetXml(xmlDocument));
            }
            // Keeping only one of the two lists filled is left to the caller, since this loop
            // writes whatever the list holds.
            foreach (AuthnContextDeclRef authnContextDeclRef in _authnContextDeclRefs) {
                xmlElement.AppendChild(authnContextDeclRef.GetXml(xmlDocument));
            }
            return xmlElement;
        }
    }
}

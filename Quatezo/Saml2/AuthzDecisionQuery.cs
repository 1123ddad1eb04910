/*
 * Represents a SAML 2.0 protocol AuthzDecisionQuery, which adds a resource, a list of actions and
 * optional evidence to what SubjectQuery holds. The XmlElement constructor lets the base read the
 * element, validates it, then collects each Action child and the Evidence child. GetXml writes the
 * resource, actions and evidence after UpdateXml. CreateSignedXml caches the owner document of the
 * first XML it builds for signing.
 */
using System.Collections.Generic;
using System.Security.Cryptography.Xml;
using System.Xml;
using Quatezo.Saml;

namespace Quatezo.Saml2 {
    public class AuthzDecisionQuery : SubjectQuery {
        private IList<Action> _actions;
        private Evidence _evidence;
        private string _resource;

        public AuthzDecisionQuery() {
            // The list is created in both constructors, so Actions is non-null unless a caller
            // assigns null.
            _actions = new List<Action>();
        }

        public AuthzDecisionQuery(XmlElement xmlElement) : base(xmlElement) {
            _actions = new List<Action>();
            if (!IsValid(xmlElement)) {
                throw new SamlException(
                    SamlExceptionStatus.XmlIsNotAnAuthenticationDecisionQuery);
            }
            if (xmlElement.HasAttribute("Resource")) {
                _resource = xmlElement.GetAttribute("Resource").Trim();
            }
            // Actions accumulate in document order, so two Action elements give two entries; for
            // Evidence, only the last one seen is kept.
            foreach (XmlNode xmlNode in xmlElement.ChildNodes) {
                if (xmlNode is XmlElement) {
                    XmlElement childXmlElement = (XmlElement) xmlNode;
                    if (Action.IsValid(childXmlElement)) {
                        _actions.Add(new Action(childXmlElement));
                    }
                    else if (Saml2.Evidence.IsValid(childXmlElement)) {
                        _evidence = new Evidence(childXmlElement);
                    }
                }
            }
        }

        /// <summary>
        /// Same lazy pattern as AuthnQuery: the XML is built once on the first call, and its
        /// document is reused afterwards.
        /// </summary>
        protected override SignedXml CreateSignedXml() {
            if (_ownerDocument == null) {
                XmlElement xmlElement = GetXml();
                _ownerDocument = xmlElement.OwnerDocument;
            }
            return new SignedXmlWithAgnosticId(_ownerDocument);
        }

        #region Properties

        public IList<Action> Actions {
            get { return _actions; }
            set { _actions = value; }
        }

        public Evidence Evidence {
            get { return _evidence; }
            set { _evidence = value; }
        }

        public string Resource {
            get { return _resource; }
            set { _resource = value; }
        }

        #endregion

        #region Methods

        public static bool IsValid(XmlElement xmlElement) {
            return xmlElement.LocalName.Equals("AuthzDecisionQuery") &&
                xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:protocol");
        }

        public override XmlElement GetXml(XmlDocument xmlDocument) {
            XmlElement xmlElement = xmlDocument.CreateElement(
                "samlp", "AuthzDecisionQuery", "urn:oasis:names:tc:SAML:2.0:protocol");
            UpdateXml(xmlElement);
            if (!string.IsNullOrEmpty(_resource)) {
                xmlElement.SetAttribute("Resource", _resource);
            }
            // Enumerating the list here means Actions must not be null when GetXml runs; an empty
            // list simply writes no Action elements.
            foreach (Action action in _actions) {
                xmlElement.AppendChild(action.GetXml(xmlDocument));
            }
            if (_evidence != null) {
                xmlElement.AppendChild(_evidence.GetXml(xmlDocument));
            }

            return xmlElement;
        }

        #endregion

        public override string ToString() {
            return GetXml().OuterXml;
        }
    }
}

/*
 * Holds a SAML 2.0 assertion-namespace AuthzDecisionStatement: the resource, the decision text,
 * the actions and optional evidence. The XmlElement constructor validates the element, then reads
 * the trimmed Resource and Decision attributes and the Action and Evidence children. GetXml writes
 * the same parts back, skipping empty strings and a null evidence. Unlike the query types, it has
 * no UpdateXml step or signing override.
 */
using System.Collections.Generic;
using System.Xml;
using Quatezo.Saml;

namespace Quatezo.Saml2 {
    public class AuthzDecisionStatement : Statement {
        private IList<Action> _actions;
        private string _decision;
        private Evidence _evidence;
        private string _resource;

        #region Constructors

        public AuthzDecisionStatement() : base(null) {
            // Both constructors start with an empty list, so parsing and GetXml can enumerate it.
            _actions = new List<Action>();
        }

        public AuthzDecisionStatement(XmlElement xmlElement)
            : base(xmlElement) {
            _actions = new List<Action>();
            if (!IsValid(xmlElement)) {
                throw new SamlException(
                    SamlExceptionStatus.XmlIsNotAnAuthzDecisionStatement);
            }
            if (xmlElement.HasAttribute("Resource")) {
                _resource = xmlElement.GetAttribute("Resource").Trim();
            }
            if (xmlElement.HasAttribute("Decision")) {
                // Decision is stored as whatever trimmed text appears; no set of allowed values is
                // checked here.
                _decision = xmlElement.GetAttribute("Decision").Trim();
            }
            // Each Action child is added in order. For Evidence, a later element replaces an
            // earlier one, and other children are ignored.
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
        
        #endregion

        #region Properties
        
        public IList<Action> Actions {
            get { return _actions; }
            set { _actions = value; }
        }

        public string Decision {
            get { return _decision; }
            set { _decision = value; }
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
            return xmlElement.LocalName.Equals("AuthzDecisionStatement") &&
                xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:assertion");

        }

        public override XmlElement GetXml(XmlDocument xmlDocument) {
            XmlElement xmlElement = xmlDocument.CreateElement(
                "saml", "AuthzDecisionStatement",
                "urn:oasis:names:tc:SAML:2.0:assertion");
            // An empty Resource or Decision is omitted, so a statement read with Decision="" is
            // written back without that attribute.
            if (!string.IsNullOrEmpty(_resource)) {
                xmlElement.SetAttribute("Resource", _resource);
            }
            if (!string.IsNullOrEmpty(_decision)) {
                xmlElement.SetAttribute("Decision", _decision);
            }
            // Actions are emitted before Evidence, regardless of where Evidence appeared in the
            // source element.
            foreach (Action action in _actions) {
                xmlElement.AppendChild(action.GetXml(xmlDocument));
            }
            if (_evidence != null) {
                xmlElement.AppendChild(_evidence.GetXml(xmlDocument));
            }

            return xmlElement;
        }

        #endregion
    }
}

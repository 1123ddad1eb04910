/*
 * Holds a SAML 2.0 AuthnStatement: when and in which session a subject was authenticated, plus
 * optional locality and context children. The XmlElement constructor validates the element, parses
 * its date attributes to UTC and picks out the two known child types. GetXml writes back only the
 * values that differ from their unset markers. DateTime.MinValue marks a missing AuthnInstant, and
 * DateTime.MaxValue marks a missing SessionNotOnOrAfter.
 */
using System;
using System.Xml;
using Quatezo.Saml;

namespace Quatezo.Saml2 {
    public class AuthnStatement : Statement {
        private AuthnContext _authnContext;
        private DateTime _authnInstant;
        private string _sessionIndex;
        private DateTime _sessionNotOnOrAfter;
        private SubjectLocality _subjectLocality;

        /// <summary>
        /// A new statement ends with AuthnInstant set to the current UTC time, so GetXml writes it,
        /// while SessionNotOnOrAfter stays at MaxValue and is omitted.
        /// </summary>
        public AuthnStatement() : base(null) {
            _authnInstant = DateTime.MinValue;
            _sessionNotOnOrAfter = DateTime.MaxValue;
            _authnInstant = DateTime.UtcNow;
        }

        public AuthnStatement(XmlElement xmlElement) : base(xmlElement) {
            // The markers are set first, so an attribute missing from the element leaves its value
            // at the marker, and GetXml will omit it again.
            _authnInstant = DateTime.MinValue;
            _sessionNotOnOrAfter = DateTime.MaxValue;
            if (!IsValid(xmlElement)) {
                throw new SamlException(
                    SamlExceptionStatus.XmlIsNotAnAuthnStatement);
            }
            // ConversionUtil.ParseDateTimeUtc handles the trimmed text, and any exception it
            // raises is not caught here.
            if (xmlElement.HasAttribute("AuthnInstant")) {
                _authnInstant = ConversionUtil.ParseDateTimeUtc(
                    xmlElement.GetAttribute("AuthnInstant").Trim());
            }
            if (xmlElement.HasAttribute("SessionIndex")) {
                _sessionIndex = xmlElement.GetAttribute(
                    "SessionIndex").Trim();
            }
            if (xmlElement.HasAttribute("SessionNotOnOrAfter")) {
                _sessionNotOnOrAfter = ConversionUtil.ParseDateTimeUtc(
                    xmlElement.GetAttribute(
                    "SessionNotOnOrAfter").Trim());
            }
            // SubjectLocality is checked before AuthnContext. Other children are ignored, and a
            // repeated one replaces the earlier one.
            foreach (XmlNode xmlNode in xmlElement.ChildNodes) {
                if (xmlNode is XmlElement) {
                    XmlElement childXmlElement = (XmlElement) xmlNode;
                    if (SubjectLocality.IsValid(childXmlElement)) {
                        _subjectLocality = new SubjectLocality(
                            childXmlElement);
                    }
                    else if (AuthnContext.IsValid(childXmlElement)) {
                        _authnContext = new AuthnContext(childXmlElement);
                    }
                }
            }
        }

        #region Properties
        
        public AuthnContext AuthnContext {
            get { return _authnContext; }
            set { _authnContext = value; }
        }

        public DateTime AuthnInstant {
            get { return _authnInstant; }
            set { _authnInstant = value; }
        }

        public string SessionIndex {
            get { return _sessionIndex; }
            set { _sessionIndex = value; }
        }

        public DateTime SessionNotOnOrAfter {
            get { return _sessionNotOnOrAfter; }
            set { _sessionNotOnOrAfter = value; }
        }

        public SubjectLocality SubjectLocality {
            get { return _subjectLocality; }
            set { _subjectLocality = value; }
        }

        #endregion

        #region Methods

        public static bool IsValid(XmlElement xmlElement) {
            return xmlElement.LocalName.Equals("AuthnStatement") &&
                xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:assertion");
        }

        public override XmlElement GetXml(XmlDocument xmlDocument) {
            XmlElement xmlElement = xmlDocument.CreateElement(
                "saml", "AuthnStatement", "urn:oasis:names:tc:SAML:2.0:assertion");
            // Comparing against the markers decides presence: an AuthnInstant equal to MinValue is
            // left out, and so is a SessionNotOnOrAfter equal to MaxValue.
            if (_authnInstant != DateTime.MinValue) {
                xmlElement.SetAttribute("AuthnInstant",
                    ConversionUtil.ToDateTimeUtc(_authnInstant));
            }
            if (!string.IsNullOrEmpty(_sessionIndex)) {
                xmlElement.SetAttribute("SessionIndex", _sessionIndex);
            }
            if (_sessionNotOnOrAfter != DateTime.MaxValue) {
                xmlElement.SetAttribute("SessionNotOnOrAfter",
                    ConversionUtil.ToDateTimeUtc(_sessionNotOnOrAfter));
            }

            // SubjectLocality is appended before AuthnContext, matching the sequence the SAML 2.0
            // schema gives for AuthnStatement.
            if (_subjectLocality != null) {
                xmlElement.AppendChild(_subjectLocality.GetXml(xmlDocument));
            }
            if (_authnContext != null) {
                xmlElement.AppendChild(_authnContext.GetXml(xmlDocument));
            }

            return xmlElement;
        }

        #endregion
    }
}

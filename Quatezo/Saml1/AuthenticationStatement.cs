/*
 * Models a SAML 1.1 authentication statement that can be built in code or read from XML and
 * written back out. The XML constructor first lets the SubjectStatement base pull out the Subject,
 * then checks the element's name and namespace and reads the method and instant. GetXml writes
 * those two attributes and then hands the subject to AppendSubject.
 */
using System;
using System.Xml;
using Quatezo.Saml;

namespace Quatezo.Saml1
{
    /// <summary>
    /// The saml:AuthenticationStatement element: the subject was authenticated by AuthenticationMethod at
    /// AuthenticationInstant.
    /// </summary>
    public class AuthenticationStatement : SubjectStatement
    {
        private string _authenticationMethod;
        private DateTime _authenticationInstant;

        public AuthenticationStatement(string authenticationMethod)
            : base(null)
        {
            _authenticationMethod = authenticationMethod;
            // A statement built in code is stamped with the current UTC time. Its Subject stays
            // null until set, because the base constructor returns early on a null element.
            _authenticationInstant = DateTime.UtcNow;
        }

        public AuthenticationStatement(XmlElement xmlElement)
            : base(xmlElement)
        {
            if (!IsValid(xmlElement))
            {
                throw new SamlException("The XML is not a SAML 1.1 AuthenticationStatement.");
            }
            _authenticationMethod = xmlElement.GetAttribute("AuthenticationMethod");
            _authenticationInstant = Tools.FromSamlDateStringToDateTime(xmlElement.GetAttribute("AuthenticationInstant").Trim());
        }

        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.LocalName.Equals("AuthenticationStatement") && xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:1.0:assertion");
        }

        public override XmlElement GetXml(XmlDocument xmlDocument)
        {
            XmlElement xmlElement = xmlDocument.CreateElement("saml", "AuthenticationStatement", "urn:oasis:names:tc:SAML:1.0:assertion");
            xmlElement.SetAttribute("AuthenticationMethod", _authenticationMethod);
            xmlElement.SetAttribute("AuthenticationInstant", Tools.FromDateTimeToSamlDateString(_authenticationInstant));
            AppendSubject(xmlElement, xmlDocument);
            return xmlElement;
        }
    }
}

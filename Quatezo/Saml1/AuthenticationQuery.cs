/*
 * Parses a samlp:AuthenticationQuery, leaving the subject to SubjectQuery and keeping the
 * AuthenticationMethod attribute. Unlike the other element classes here, it declares no GetXml of
 * its own.
 */
using System.Xml;
using Quatezo.Saml;

namespace Quatezo.Saml1
{
    /// <summary>
    /// The samlp:AuthenticationQuery element: asks for authentication statements about the subject.
    /// </summary>
    public class AuthenticationQuery : SubjectQuery
    {
        private readonly string _authenticationMethod;

        public AuthenticationQuery(XmlElement xmlElement)
            : base(xmlElement)
        {
            if (!IsValid(xmlElement))
            {
                throw new SamlException("The XML is not a SAML 1.1 AuthenticationQuery.");
            }
            // An absent attribute yields an empty string rather than null.
            _authenticationMethod = xmlElement.GetAttribute("AuthenticationMethod");
        }

        public static bool IsValid(XmlElement xmlElement)
        {
            return IsValid(xmlElement, "AuthenticationQuery");
        }

        public string AuthenticationMethod
        {
            get { return _authenticationMethod; }
        }
    }
}

using System.Xml;
using Quatezo.Saml;

namespace Quatezo.Saml1
{
    /// <summary>
    /// The samlp:AuthorizationDecisionQuery element: asks whether the subject may act on a resource.
    /// </summary>
    public class AuthorizationDecisionQuery : SubjectQuery
    {
        public AuthorizationDecisionQuery(XmlElement xmlElement)
            : base(xmlElement)
        {
            if (!IsValid(xmlElement))
            {
                throw new SamlException("The XML is not a SAML 1.1 AuthorizationDecisionQuery.");
            }
        }

        public static bool IsValid(XmlElement xmlElement)
        {
            return IsValid(xmlElement, "AuthorizationDecisionQuery");
        }
    }
}

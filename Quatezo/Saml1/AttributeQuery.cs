using System.Xml;
using Quatezo.Saml;

namespace Quatezo.Saml1
{
    /// <summary>
    /// The samlp:AttributeQuery element: asks for attribute statements about the subject.
    /// </summary>
    public class AttributeQuery : SubjectQuery
    {
        public AttributeQuery(XmlElement xmlElement)
            : base(xmlElement)
        {
            if (!IsValid(xmlElement))
            {
                throw new SamlException("The XML is not a SAML 1.1 AttributeQuery.");
            }
        }

        public static bool IsValid(XmlElement xmlElement)
        {
            return IsValid(xmlElement, "AttributeQuery");
        }
    }
}

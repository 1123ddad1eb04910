/*
 * Represents the OneTimeUse condition, which has no content. Reading only checks that the element
 * is a saml:OneTimeUse in the assertion namespace. Writing produces an empty element with that
 * name, so nothing the element carried besides its name is written back.
 */
using System.Xml;

namespace Quatezo.Saml2
{
    /// <summary>
    /// The saml:OneTimeUse condition.
    /// </summary>
    public class OneTimeUse : Condition
    {
        public OneTimeUse(XmlElement xmlElement)
            : base(xmlElement)
        {
            if (!IsValid(xmlElement))
            {
                throw new Saml.SamlException("The XML is not a OneTimeUse.");
            }
        }

        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.LocalName.Equals("OneTimeUse") && xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:assertion");
        }

        public override XmlElement GetXml(XmlDocument xmlDocument)
        {
            return xmlDocument.CreateElement("saml", "OneTimeUse", "urn:oasis:names:tc:SAML:2.0:assertion");
        }
    }
}

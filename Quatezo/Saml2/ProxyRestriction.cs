/*
 * Keeps a ProxyRestriction condition as the element that was read, without parsing its children.
 * The constructor checks the name and namespace before storing the element. GetXml deep-imports
 * that stored element into the target document, so its Count and Audience children are carried
 * over unchanged.
 */
using System.Xml;

namespace Quatezo.Saml2
{
    /// <summary>
    /// The saml:ProxyRestriction condition, kept as read (Count and Audience children).
    /// </summary>
    public class ProxyRestriction : Condition
    {
        private readonly XmlElement element;

        public ProxyRestriction(XmlElement xmlElement)
            : base(xmlElement)
        {
            if (!IsValid(xmlElement))
            {
                throw new Saml.SamlException("The XML is not a ProxyRestriction.");
            }
            element = xmlElement;
        }

        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.LocalName.Equals("ProxyRestriction") && xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:assertion");
        }

        public override XmlElement GetXml(XmlDocument xmlDocument)
        {
            return (XmlElement)xmlDocument.ImportNode(element, true);
        }
    }
}

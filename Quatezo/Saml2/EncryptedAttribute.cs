/*
 * Wraps a saml:EncryptedAttribute element. The constructor accepts only that element. GetXml
 * creates a new element of that name and lets the base class's UpdateXml fill it.
 */
using System.Xml;
using Quatezo.Saml;

namespace Quatezo.Saml2
{
    /// <summary>
    /// The saml:EncryptedAttribute element.
    /// </summary>
    public class EncryptedAttribute : EncryptedElementType
    {
        public EncryptedAttribute(XmlElement xmlElement)
            : base(xmlElement)
        {
            // The base constructor has already run with the element by the time this check throws.
            if (!IsValid(xmlElement))
            {
                throw new SamlException("The XML is not an EncryptedAttribute.");
            }
        }

        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.LocalName.Equals("EncryptedAttribute") && xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:assertion");
        }

        public override XmlElement GetXml(XmlDocument xmlDocument)
        {
            XmlElement xmlElement = xmlDocument.CreateElement("saml", "EncryptedAttribute", "urn:oasis:names:tc:SAML:2.0:assertion");
            UpdateXml(xmlElement);
            return xmlElement;
        }
    }
}

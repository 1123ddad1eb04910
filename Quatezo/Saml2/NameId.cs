/*
 * Wraps a saml:NameID element from the assertion namespace, using NameIdType for its value and
 * qualifiers. When reading, the element's name and namespace are checked after the base
 * constructor has run. When writing, a fresh saml:NameID is created and the base fills it in.
 */
using System.Xml;
using Quatezo.Saml;

namespace Quatezo.Saml2
{
    /// <summary>
    /// The saml:NameID element.
    /// </summary>
    public class NameId : NameIdType
    {
        public NameId(string nameId, string nameQualifier, string spNameQualifier, string format, string spProvidedId)
            : base(nameId, nameQualifier, spNameQualifier, format, spProvidedId)
        {
        }

        public NameId(XmlElement xmlElement)
            : base(xmlElement)
        {
            if (!IsValid(xmlElement))
            {
                throw new SamlException("The XML is not a NameID.");
            }
        }

        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.LocalName.Equals("NameID") && xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:assertion");
        }

        public override XmlElement GetXml(XmlDocument xmlDocument)
        {
            // The new element is filled by the base type's UpdateXml before it is returned.
            XmlElement xmlElement = xmlDocument.CreateElement("saml", "NameID", "urn:oasis:names:tc:SAML:2.0:assertion");
            UpdateXml(xmlElement);
            return xmlElement;
        }
    }
}

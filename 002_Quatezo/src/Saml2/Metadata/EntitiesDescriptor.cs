using System.Xml;
using Quatezo.Saml;

namespace Quatezo.Saml2.Metadata
{
    /// <summary>
    /// The md:EntitiesDescriptor element, kept as read (the metadata model is not parsed yet).
    /// </summary>
    public class EntitiesDescriptor : SamlObject
    {
        private readonly XmlElement _element;

        public EntitiesDescriptor(XmlElement xmlElement)
            : base(xmlElement)
        {
            if (!IsValid(xmlElement))
            {
                throw new SamlException("The XML is not an EntitiesDescriptor.");
            }
            _element = xmlElement;
        }

        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.LocalName.Equals("EntitiesDescriptor") && xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:metadata");
        }

        public override XmlElement GetXml(XmlDocument xmlDocument)
        {
            return (XmlElement)xmlDocument.ImportNode(_element, true);
        }
    }
}

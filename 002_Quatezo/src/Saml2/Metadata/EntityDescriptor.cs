using System.Xml;
using Quatezo.Saml;

namespace Quatezo.Saml2.Metadata
{
    /// <summary>
    /// The md:EntityDescriptor element, kept as read (the metadata model is not parsed yet).
    /// </summary>
    public class EntityDescriptor : SamlObject
    {
        private readonly XmlElement _element;

        public EntityDescriptor(XmlElement xmlElement)
            : base(xmlElement)
        {
            if (!IsValid(xmlElement))
            {
                throw new SamlException("The XML is not an EntityDescriptor.");
            }
            _element = xmlElement;
        }

        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.LocalName.Equals("EntityDescriptor") && xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:metadata");
        }

        public override XmlElement GetXml(XmlDocument xmlDocument)
        {
            return (XmlElement)xmlDocument.ImportNode(_element, true);
        }
    }
}

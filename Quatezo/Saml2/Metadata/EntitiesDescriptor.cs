using System.Xml;
using Quatezo.Saml;

namespace Quatezo.Saml2.Metadata
{
    /// <summary>
    /// The md:EntitiesDescriptor element: its entity descriptors and nested entities descriptors are read into
    /// their classes; its signature and extensions are kept as XML.
    /// </summary>
    public class EntitiesDescriptor : MetadataElement
    {
        public EntitiesDescriptor(XmlElement xmlElement)
            : base(xmlElement)
        {
            if (!IsValid(xmlElement))
            {
                throw new SamlException("The XML is not an EntitiesDescriptor.");
            }
            Read(xmlElement);
        }

        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.LocalName.Equals("EntitiesDescriptor") && xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:metadata");
        }

        protected override SamlObject ReadChild(XmlElement childElement)
        {
            if (EntityDescriptor.IsValid(childElement))
            {
                return new EntityDescriptor(childElement);
            }
            if (IsValid(childElement))
            {
                return new EntitiesDescriptor(childElement);
            }
            return null;
        }
    }
}

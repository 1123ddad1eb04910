using System.Xml;
using Quatezo.Saml;

namespace Quatezo.Saml2.Metadata
{
    /// <summary>
    /// The md:EntityDescriptor element: its role descriptors are read into <see cref="RoleDescriptor"/>; its
    /// signature, extensions, affiliation descriptor, organization, contact persons and additional metadata
    /// locations are kept as XML.
    /// </summary>
    public class EntityDescriptor : MetadataElement
    {
        public EntityDescriptor(XmlElement xmlElement)
            : base(xmlElement)
        {
            if (!IsValid(xmlElement))
            {
                throw new SamlException("The XML is not an EntityDescriptor.");
            }
            Read(xmlElement);
        }

        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.LocalName.Equals("EntityDescriptor") && xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:metadata");
        }

        protected override SamlObject ReadChild(XmlElement childElement)
        {
            return RoleDescriptor.IsValid(childElement) ? new RoleDescriptor(childElement) : null;
        }
    }
}

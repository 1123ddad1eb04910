using System.Xml;
using Quatezo.Saml;

namespace Quatezo.Saml2.Metadata
{
    /// <summary>
    /// The md:AttributeConsumingService element of an SP: its service names and descriptions are read into their
    /// classes; its requested attributes are kept as XML.
    /// </summary>
    public class AttributeConsumingService : MetadataElement
    {
        public AttributeConsumingService(XmlElement xmlElement)
            : base(xmlElement)
        {
            if (!IsValid(xmlElement))
            {
                throw new SamlException("The XML is not an AttributeConsumingService.");
            }
            Read(xmlElement);
        }

        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.LocalName.Equals("AttributeConsumingService") && xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:metadata");
        }

        protected override SamlObject ReadChild(XmlElement childElement)
        {
            if (ServiceName.IsValid(childElement))
            {
                return new ServiceName(childElement);
            }
            if (ServiceDescription.IsValid(childElement))
            {
                return new ServiceDescription(childElement);
            }
            return null;
        }
    }
}

using Quatezo.Saml;

namespace Quatezo.Saml2.Metadata
{
    using System.Xml;

    /// <summary>
    /// This class models the NameIdMappingService endpoint as defined in SAML V2.0 Metadata.
    /// </summary>
    public class NameIdMappingService : Endpoint
    {
        /// <summary>
        /// Constructs an instance of NameIdMappingService.
        /// </summary>
        public NameIdMappingService()
        {
        }

        /// <summary>
        /// Constructs an instance of NameIdMappingService with an XmlElement.
        /// </summary>
        /// <param name="xmlElement"></param>
        public NameIdMappingService(XmlElement xmlElement)
            : base(xmlElement)
        {
            /// An endpoint must contain and NameIdMappingService tag and namespace in its XmlElement
            /// form.
            if (!IsValid(xmlElement))
            {
                // Thrown after the base constructor has read the attributes.
                throw new SamlException(SamlExceptionStatus.XmlIsNotAnNameIdMappingService);
            }
        }

        /// <summary>
        /// Determines whether the XmlElement instance is an NameIdMappingService endpoint and has
        /// the correct namespace and tag.
        /// </summary>
        /// <param name="xmlElement"></param>
        /// <returns></returns>
        public static bool IsValid(XmlElement xmlElement)
        {
            // The local name uses "ID" in capitals even though the class name does not; the match
            // is ordinal.
            return xmlElement.LocalName.Equals("NameIDMappingService")
                && xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:metadata");
        }

        /// <summary>
        /// Gets the XmlElement represented by this object.
        /// </summary>
        /// <param name="xmlDocument"></param>
        /// <returns></returns>
        public override XmlElement GetXml(XmlDocument xmlDocument)
        {
            // The NameIdMappingService is represented by an element in XML.
            XmlElement xmlElement = xmlDocument.CreateElement("md", "NameIDMappingService", "urn:oasis:names:tc:SAML:2.0:metadata");
            // A plain endpoint, so only the non-empty Binding, Location and ResponseLocation are
            // written.
            base.UpdateXml(xmlElement);
            return xmlElement;
        }
    }
}

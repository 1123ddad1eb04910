using Quatezo.Saml;

namespace Quatezo.Saml2.Metadata
{
    using System.Xml;

    /// <summary>
    /// This class models the AssertionConsumerService endpoint as defined in SAML V2.0 Metadata.
    /// </summary>
    public class AssertionConsumerService : IndexedEndpointType
    {
        /// <summary>
        /// Constructs an instance of AssertionConsumerService.
        /// </summary>
        public AssertionConsumerService()
        {
        }

        /// <summary>
        /// Consructs an instance of AssertionConsumerService with an XmlElement.
        /// </summary>
        /// <param name="xmlElement"></param>
        public AssertionConsumerService(XmlElement xmlElement)
            : base(xmlElement)
        {
            /// An endpoint must contain and AssertionConsumerService tag and namespace in its XmlElement
            /// form.
            if (!IsValid(xmlElement))
            {
                // Thrown only after the base constructors have already parsed index and isDefault,
                // so a bad index reports the index failure first.
                throw new SamlException(SamlExceptionStatus.XmlIsNotAnAssertionConsumerService);
            }
        }

        /// <summary>
        /// Determines whether the XmlElement instance is an AssertionConsumerService endpoint and has
        /// the correct namespace and tag.
        /// </summary>
        /// <param name="xmlElement"></param>
        /// <returns></returns>
        public static bool IsValid(XmlElement xmlElement)
        {
            // Ordinal match on local name and the metadata namespace URI; the prefix is not
            // checked.
            return xmlElement.LocalName.Equals("AssertionConsumerService")
                && xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:metadata");
        }

        /// <summary>
        /// Gets the XmlElement represented by this object.
        /// </summary>
        /// <param name="xmlDocument"></param>
        /// <returns></returns>
        public override XmlElement GetXml(XmlDocument xmlDocument)
        {
            // This endpoint is an element
            XmlElement xmlElement = xmlDocument.CreateElement("md", "AssertionConsumerService", "urn:oasis:names:tc:SAML:2.0:metadata");
            // Goes through the indexed override, so index and isDefault are always emitted.
            base.UpdateXml(xmlElement);
            return xmlElement;
        }
    }
}

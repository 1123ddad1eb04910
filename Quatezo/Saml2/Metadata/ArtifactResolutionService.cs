using Quatezo.Saml;

namespace Quatezo.Saml2.Metadata
{
    using System;
    using System.Xml;

    /// <summary>
    /// This class defines the ArtifactResolutionService endpoint as defined in SAML V2.0 Wire-Level Format.
    /// </summary>
    public class ArtifactResolutionService : IndexedEndpointType
    {
        /// <summary>
        /// Initializes an instance of ArtifactResolutionService.
        /// </summary>
        public ArtifactResolutionService()
        {
        }

        /// <summary>
        /// Initializes an instance of ArtifactResolutionService with an XmlElement.
        /// </summary>
        /// <param name="xmlElement"></param>
        public ArtifactResolutionService(XmlElement xmlElement)
            : base(xmlElement)
        {
            /// An artifact resolution service endpoint must contain specific namespace and tag details
            /// when in XML form.
            if (!IsValid(xmlElement))
            {
                // Thrown after the base constructors have parsed the attributes, including the
                // index parse, so a bad index throws before the element name is checked.
                throw new SamlException(SamlExceptionStatus.XmlIsNotAnArtifactResolutionService);
            }
        }

        /// <summary>
        /// Determines whether the XmlElement instance is an artifact resolution service and has the
        /// correct namespace and tag.
        /// </summary>
        /// <param name="xmlElement"></param>
        /// <returns></returns>
        public static bool IsValid(XmlElement xmlElement)
        {
            // Ordinal match on local name and the metadata namespace URI; the prefix is not
            // checked.
            return xmlElement.LocalName.Equals("ArtifactResolutionService")
                && xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:metadata");
        }

        /// <summary>
        /// Gets the XmlElement instance represented by this object.
        /// </summary>
        /// <param name="xmlDocument"></param>
        /// <returns></returns>
        public override XmlElement GetXml(XmlDocument xmlDocument)
        {
            // The ArtifactResolutionService is an element
            XmlElement xmlElement = xmlDocument.CreateElement("md", "ArtifactResolutionService", "urn:oasis:names:tc:SAML:2.0:metadata");
            // Goes through the indexed override, so index and isDefault are always emitted.
            base.UpdateXml(xmlElement);
            return xmlElement;
        }
    }
}

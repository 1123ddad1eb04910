using Quatezo.Saml;

namespace Quatezo.Saml2.Metadata
{
    using System.Xml;

    /// <summary>
    /// This class models the ManageNameIdService endpoint as defined in SAML V2.0 Metadata.
    /// </summary>
    public class ManageNameIdService : Endpoint
    {
        /// <summary>
        /// Constructs an instance of ManageNameIdService.
        /// </summary>
        public ManageNameIdService()
        {
        }

        /// <summary>
        /// Constructs an instance of ManageNameIdService with an XmlElement.
        /// </summary>
        /// <param name="xmlElement"></param>
        public ManageNameIdService(XmlElement xmlElement) : base(xmlElement)
        {
            /// An endpoint must contain and ManageNameIdService tag and namespace in its XmlElement
            /// form.
            if (!IsValid(xmlElement))
            {
                // Thrown after the base constructor has read the attributes.
                throw new SamlException(SamlExceptionStatus.XmlIsNotAManageNameIdService);
            }
        }

        /// <summary>
        /// Determines whether the XmlElement instance is an ManageNameIdService endpoint and has
        /// the correct namespace and tag.
        /// </summary>
        /// <param name="xmlElement"></param>
        /// <returns></returns>
        public static bool IsValid(XmlElement xmlElement)
        {
            // The local name uses "ID" in capitals even though the class name does not.
            return xmlElement.LocalName.Equals("ManageNameIDService")
                && xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:metadata");
        }

        /// <summary>
        /// Gets the XmlElement represented by this object.
        /// </summary>
        /// <param name="xmlDocument"></param>
        /// <returns></returns>
        public override XmlElement GetXml(XmlDocument xmlDocument)
        {
            // The ManageNameIdService is represented in XML by an element.
            XmlElement xmlElement = xmlDocument.CreateElement("md", "ManageNameIDService", "urn:oasis:names:tc:SAML:2.0:metadata");
            // A plain endpoint, so only the non-empty Binding, Location and ResponseLocation are
            // written.
            base.UpdateXml(xmlElement);
            return xmlElement;
        }
    }
}

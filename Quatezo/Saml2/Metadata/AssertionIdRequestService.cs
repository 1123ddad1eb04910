using Quatezo.Saml;

namespace Quatezo.Saml2.Metadata
{
    using System.Xml;

    /// <summary>
    /// This class models the AssertionIDRequestService endpoint as defined in SAML V2.0 Metadata.
    /// </summary>
    public class AssertionIdRequestService : Endpoint
    {
        /// <summary>
        /// Constructs an instance of AssertionIDRequestService.
        /// </summary>
        public AssertionIdRequestService()
        {
        }

        /// <summary>
        /// Constructs an instance of AssertionIDRequestService with an XmlElement.
        /// </summary>
        /// <param name="xmlElement"></param>
        public AssertionIdRequestService(XmlElement xmlElement) : base(xmlElement)
        {
            /// An endpoint must contain and AssertionIDRequestService tag and namespace in its XmlElement
            /// form.
            if (!IsValid(xmlElement))
            {
                // The base constructor reads the attributes first, so this check runs on an
                // already-filled object before it is thrown away.
                throw new SamlException(SamlExceptionStatus.XmlIsNotAnAssertionIdRequestService);
            }
        }

        /// <summary>
        /// Determines whether the XmlElement instance is an AssertionIDRequestService endpoint and has
        /// the correct namespace and tag.
        /// </summary>
        /// <param name="xmlElement"></param>
        /// <returns></returns>
        public static bool IsValid(XmlElement xmlElement)
        {
            // The local name uses "ID" in capitals even though the class name does not.
            return xmlElement.LocalName.Equals("AssertionIDRequestService")
                && xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:metadata");
        }

        /// <summary>
        /// Gets the XmlElement represented by this object.
        /// </summary>
        /// <param name="xmlDocument"></param>
        /// <returns></returns>
        public override XmlElement GetXml(XmlDocument xmlDocument)
        {
            // The AssertionIDRequestService is an element outputted in XML
            XmlElement xmlElement = xmlDocument.CreateElement("md", "AssertionIDRequestService", "urn:oasis:names:tc:SAML:2.0:metadata");
            // A plain endpoint, so no index or isDefault attributes are written.
            base.UpdateXml(xmlElement);
            return xmlElement;
        }
    }
}

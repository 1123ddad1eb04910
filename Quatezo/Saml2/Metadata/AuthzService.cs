using Quatezo.Saml;

namespace Quatezo.Saml2.Metadata
{
    using System.Xml;

    /// <summary>
    /// This class models the AuthzService endpoint as defined in SAML V2.0 Metadata.
    /// </summary>
    public class AuthzService : Endpoint
    {
        /// <summary>
        /// Constructs an instance of AuthzService.
        /// </summary>
        public AuthzService()
        {
        }

        /// <summary>
        /// Constructs an instance of AuthzService with an XmlElement.
        /// </summary>
        /// <param name="xmlElement"></param>
        public AuthzService(XmlElement xmlElement)
            : base(xmlElement)
        {
            /// An endpoint must contain and AuthzService tag and namespace in its XmlElement
            /// form.
            if (!IsValid(xmlElement))
            {
                // Thrown after the base constructor has read the attributes.
                throw new SamlException(SamlExceptionStatus.XmlIsNotAnAuthzService);
            }
        }

        /// <summary>
        /// Determines whether the XmlElement instance is an AuthzService endpoint and has
        /// the correct namespace and tag.
        /// </summary>
        /// <param name="xmlElement"></param>
        /// <returns></returns>
        public static bool IsValid(XmlElement xmlElement)
        {
            // Ordinal match on local name and the metadata namespace URI; the prefix is not
            // checked.
            return xmlElement.LocalName.Equals("AuthzService")
                && xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:metadata");
        }

        /// <summary>
        /// Gets the XmlElement represented by this instance.
        /// </summary>
        /// <param name="xmlDocument"></param>
        /// <returns></returns>
        public override XmlElement GetXml(XmlDocument xmlDocument)
        {
            // The AuthzService of the endpoint is represented in XML
            XmlElement xmlElement = xmlDocument.CreateElement("md", "AuthzService", "urn:oasis:names:tc:SAML:2.0:metadata");
            // A plain endpoint, so only the non-empty Binding, Location and ResponseLocation are
            // written.
            base.UpdateXml(xmlElement);
            return xmlElement;
        }
    }
}

using Quatezo.Saml;

namespace Quatezo.Saml2.Metadata
{
    using System.Xml;

    /// <summary>
    /// This class models the AuthnQueryService endpoint as defined in SAML V2.0 Metadata.
    /// </summary>
    public class AuthnQueryService : Endpoint
    {
        /// <summary>
        /// Constructs an instance of AuthnQueryService.
        /// </summary>
        public AuthnQueryService()
        {
        }

        /// <summary>
        /// Constructs an instance of AuthnQueryService with an XmlElement.
        /// </summary>
        /// <param name="xmlElement"></param>
        public AuthnQueryService(XmlElement xmlElement)
            : base(xmlElement)
        {
            /// An endpoint must contain and AuthnQueryService tag and namespace in its XmlElement
            /// form.
            if (!IsValid(xmlElement))
            {
                // Thrown after the base constructor has read the attributes.
                throw new SamlException(SamlExceptionStatus.XmlIsNotAnAuthnQueryService);
            }
        }

        /// <summary>
        /// Determines whether the XmlElement instance is an AuthnQueryService endpoint and has
        /// the correct namespace and tag.
        /// </summary>
        /// <param name="xmlElement"></param>
        /// <returns></returns>
        public static bool IsValid(XmlElement xmlElement)
        {
            // Ordinal match on local name and the metadata namespace URI; the prefix is not
            // checked.
            return xmlElement.LocalName.Equals("AuthnQueryService")
                && xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:metadata");
        }

        /// <summary>
        /// Gets the XmlElement object represented by this instance.
        /// </summary>
        /// <param name="xmlDocument"></param>
        /// <returns></returns>
        public override XmlElement GetXml(XmlDocument xmlDocument)
        {
            // The AuthnQueryService is an element
            XmlElement xmlElement = xmlDocument.CreateElement("md", "AuthnQueryService", "urn:oasis:names:tc:SAML:2.0:metadata");
            // A plain endpoint, so only the non-empty Binding, Location and ResponseLocation are
            // written.
            base.UpdateXml(xmlElement);
            return xmlElement;
        }
    }
}

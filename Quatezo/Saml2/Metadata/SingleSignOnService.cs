using Quatezo.Saml;

namespace Quatezo.Saml2.Metadata
{
    using System.Xml;

    /// <summary>
    /// This class models the SingleSignOnService endpoint defined by SAML V2.0 Metadata.
    /// </summary>
    public class SingleSignOnService : Endpoint
    {
        /// <summary>
        /// Constructs an instance of SingleSignOnService.
        /// </summary>
        public SingleSignOnService()
        {
        }

        /// <summary>
        /// Constructs an instance of SingleSignOnService with an XmlElement.
        /// </summary>
        /// <param name="xmlElement"></param>
        public SingleSignOnService(XmlElement xmlElement)
            : base(xmlElement)
        {
            /// An endpoint must contain and SingleSignOnService tag and namespace in its XmlElement
            /// form.
            if (!IsValid(xmlElement))
            {
                // Thrown after the base constructor has read the attributes.
                throw new SamlException(SamlExceptionStatus.XmlIsNotAnSingleSignOnService);
            }
        }

        /// <summary>
        /// Determines whether the XmlElement instance is an SingleSignOnService endpoint and has
        /// the correct namespace and tag.
        /// </summary>
        /// <param name="xmlElement"></param>
        /// <returns></returns>
        public static bool IsValid(XmlElement xmlElement)
        {
            // Ordinal match on local name and the metadata namespace URI; the prefix is not
            // checked.
            return xmlElement.LocalName.Equals("SingleSignOnService")
                && xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:metadata");
        }

        /// <summary>
        /// Gets the XmlElement represented by this object.
        /// </summary>
        /// <param name="xmlDocument"></param>
        /// <returns></returns>
        public override XmlElement GetXml(XmlDocument xmlDocument)
        {
            // The SingleSignOnService is represented by an element
            XmlElement xmlElement = xmlDocument.CreateElement("md", "SingleSignOnService", "urn:oasis:names:tc:SAML:2.0:metadata");
            // A plain endpoint, so only the non-empty Binding, Location and ResponseLocation are
            // written.
            base.UpdateXml(xmlElement);
            return xmlElement;
        }
    }
}

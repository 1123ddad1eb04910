using Quatezo.Saml;
using Quatezo.Saml2.Metadata;

namespace Quatezo.Saml2.Metadata
{
    using System.Xml;

    /// <summary>
    /// This class models the ServiceName endpoint defined by SAML V2.0 Metadata.
    /// </summary>
    public class ServiceName : SamlObject
    {
        /// <summary>
        /// Stays null after the parameterless constructor; GetXml then needs a value set first.
        /// </summary>
        private LocalizedString _serviceName;

        /// <summary>
        /// Constructs an instance of ServiceName.
        /// </summary>
        public ServiceName()
            : base(null)
        {
        }

        /// <summary>
        /// Consructs an instance of ServiceName with an XmlElement.
        /// </summary>
        /// <param name="xmlElement"></param>
        public ServiceName(XmlElement xmlElement) : base(xmlElement)
        {
            /// An endpoint must contain and ServiceName tag and namespace in its XmlElement
            /// form.
            if (!IsValid(xmlElement))
            {
                // The check comes before the text and xml:lang are read.
                throw new SamlException(SamlExceptionStatus.XmlIsNotAServiceName);
            }

            // The localized name of the service is the text of the element
            _serviceName = new LocalizedString(xmlElement);
        }

        /// <summary>
        /// Constructs an instance of ServiceName.
        /// </summary>
        /// <param name="name">The name of the service.</param>
        /// <param name="language">A language tag to associated with the service name.</param>
        public ServiceName(string name, string language)
            : base(null)
        {
            // The service name text and language are stored untrimmed.
            _serviceName = new LocalizedString(name, language);
        }

        /// <summary>
        /// Determines whether the XmlElement instance is an ServiceName endpoint and has
        /// the correct namespace and tag.
        /// </summary>
        /// <param name="xmlElement"></param>
        /// <returns></returns>
        public static bool IsValid(XmlElement xmlElement)
        {
            // Ordinal match on local name and the metadata namespace URI; the prefix is not
            // checked.
            return xmlElement.LocalName.Equals("ServiceName")
                && xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:metadata");
        }

        /// <summary>
        /// Gets the XmlElement represented by this object.
        /// </summary>
        /// <param name="xmlDocument"></param>
        /// <returns></returns>
        public override XmlElement GetXml(XmlDocument xmlDocument)
        {
            // The ServiceName is represented by a localized string tagged as an element.
            XmlElement xmlElement = xmlDocument.CreateElement("md", "ServiceName", "urn:oasis:names:tc:SAML:2.0:metadata");
            // Calls Update on the name, so it must be set first.
            _serviceName.Update(xmlElement);
            return xmlElement;
        }

        /// <summary>
        /// The same LocalizedString instance is shared with the caller rather than copied.
        /// </summary>
        public LocalizedString Name
        {
            get { return _serviceName; }
            set { _serviceName = value; }
        }
    }
}

using Quatezo.Saml;

namespace Quatezo.Saml2.Metadata
{
    using System.Xml;

    /// <summary>
    /// This class models the ServiceDescription endpoint as defined in SAML V2.0 Metadata.
    /// </summary>
    public class ServiceDescription : SamlObject
    {
        /// <summary>
        /// Stays null after the parameterless constructor; GetXml then needs a value set first.
        /// </summary>
        private LocalizedString _description;

        /// <summary>
        /// Constructs an instance of ServiceDescription.
        /// </summary>
        public ServiceDescription()
            : base(null)
        {
        }

        /// <summary>
        /// Consructs an instance of ServiceDescription with an XmlElement.
        /// </summary>
        /// <param name="xmlElement"></param>
        public ServiceDescription(XmlElement xmlElement)
            : base(xmlElement)
        {
            /// An endpoint must contain and ServiceDescription tag and namespace in its XmlElement
            /// form.
            if (!IsValid(xmlElement))
            {
                // The check comes before the text and xml:lang are read.
                throw new SamlException(SamlExceptionStatus.XmlIsNotAServiceDescription);
            }

            /// The localized service description is the text of the element.
            _description = new LocalizedString(xmlElement);
        }

        /// <summary>
        /// Constructs an instance of ServiceDescription.
        /// </summary>
        /// <param name="name">The description of the service.</param>
        /// <param name="language">A language tag to assocaite with the service description name.</param>
        public ServiceDescription(string name, string language)
            : base(null)
        {
            // The description text and language are stored untrimmed.
            _description = new LocalizedString(name, language);
        }

        /// <summary>
        /// Determines whether the XmlElement instance is an ServiceDescription endpoint and has
        /// the correct namespace and tag.
        /// </summary>
        /// <param name="xmlElement"></param>
        /// <returns></returns>
        public static bool IsValid(XmlElement xmlElement)
        {
            // Ordinal match on local name and the metadata namespace URI; the prefix is not
            // checked.
            return xmlElement.LocalName.Equals("ServiceDescription")
                && xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:metadata");
        }

        /// <summary>
        /// Gets the XmlElement that represents the ServiceDescription endpoint.
        /// </summary>
        /// <param name="xmlDocument"></param>
        /// <returns></returns>
        public override XmlElement GetXml(XmlDocument xmlDocument)
        {
            // The ServiceDescription of the endpoint is a localized string with a tag.
            XmlElement xmlElement = xmlDocument.CreateElement("md", "ServiceDescription", "urn:oasis:names:tc:SAML:2.0:metadata");
            // Calls Update on the description, so it must be set, either by a constructor taking
            // values or through Description.
            _description.Update(xmlElement);
            return xmlElement;
        }

        /// <summary>
        /// The same LocalizedString instance is shared with the caller rather than copied.
        /// </summary>
        public LocalizedString Description
        {
            get { return _description; }
            set { _description = value; }
        }
    }
}

using Quatezo.Saml;

namespace Quatezo.Saml2.Metadata
{
    using System.Xml;

    /// <summary>
    /// This class models the AttributeProfile endpoint defined by SAML V2.0 Metadata.
    /// </summary>
    public class AttributeProfile : SamlObject
    {
        /// <summary>
        /// Stays null for the parameterless constructor until ProfileUri is set.
        /// </summary>
        private string _profileUri;

        /// <summary>
        /// Constructs an instance of AttributeProfile.
        /// </summary>
        public AttributeProfile()
            : base(null)
        {
        }

        /// <summary>
        /// Constructs an instance of AttributeProfile with an XmlElement.
        /// </summary>
        /// <param name="xmlElement"></param>
        public AttributeProfile(XmlElement xmlElement)
            : base(xmlElement)
        {
            /// An endpoint must contain and AttributeProfile tag and namespace in its XmlElement
            /// form.
            if (!IsValid(xmlElement))
            {
                // The check comes before the text is read, so a wrong element is rejected without
                // reading it.
                throw new SamlException(SamlExceptionStatus.XmlIsNotAnAttributeProfile);
            }

            /// The text of the element is the actual uri of the profile
            _profileUri = xmlElement.InnerText.Trim();
        }

        /// <summary>
        /// Determines whether the XmlElement instance is an AttributeProfile endpoint and has
        /// the correct namespace and tag.
        /// </summary>
        /// <param name="xmlElement"></param>
        /// <returns></returns>
        public static bool IsValid(XmlElement xmlElement)
        {
            // Ordinal match on local name and the metadata namespace URI; the prefix is not
            // checked.
            return xmlElement.LocalName.Equals("AttributeProfile")
                && xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:metadata");
        }

        /// <summary>
        /// Gets the XmlElement represented by this object.
        /// </summary>
        /// <param name="xmlDocument"></param>
        /// <returns></returns>
        public override XmlElement GetXml(XmlDocument xmlDocument)
        {
            // The element that describes the profile, including the namespace
            XmlElement xmlElement = xmlDocument.CreateElement("md", "AttributeProfile", "urn:oasis:names:tc:SAML:2.0:metadata");

            // The profile URI is the text of the element
            xmlElement.AppendChild(xmlDocument.CreateTextNode(_profileUri));
            // A null ProfileUri still adds a text node, giving an element with empty text.
            return xmlElement;
        }

        /// <summary>
        /// Set as given; surrounding whitespace is not trimmed, unlike the value read from XML.
        /// </summary>
        public string ProfileUri
        {
            get { return _profileUri; }
            set { _profileUri = value; }
        }
    }
}

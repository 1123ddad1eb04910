using Quatezo.Saml;

namespace Quatezo.Saml2.Metadata
{
    using System.Xml;

    /// <summary>
    /// This class models the NameIdFormat endpoint defined by SAML V2.0 Metadata.
    /// </summary>
    public class NameIdFormat : SamlObject
    {
        /// <summary>
        /// Stays null until Format is set or the object is built from XML.
        /// </summary>
        private string _format;

        /// <summary>
        /// Constructs an instance of NameIdFormat.
        /// </summary>
        public NameIdFormat()
            : base(null)
        {

        }

        /// <summary>
        /// Constructs an instance of NameIdFormat with an XmlElement.
        /// </summary>
        /// <param name="xmlElement"></param>
        public NameIdFormat(XmlElement xmlElement)
            : base(xmlElement)
        {
            /// An endpoint must contain and NameIdFormat tag and namespace in its XmlElement
            /// form.
            if (!IsValid(xmlElement))
            {
                // The check comes before the text is read.
                throw new SamlException(SamlExceptionStatus.XmlIsNotANameIdFormat);
            }

            // The format of the name identifier is the text of the element
            _format = xmlElement.InnerText.Trim();
        }

        /// <summary>
        /// Determines whether the XmlElement instance is an NameIdFormat endpoint and has
        /// the correct namespace and tag.
        /// </summary>
        /// <param name="xmlElement"></param>
        /// <returns></returns>
        public static bool IsValid(XmlElement xmlElement)
        {
            // The local name uses "ID" in capitals even though the class name does not; the match
            // is ordinal.
            return xmlElement.LocalName.Equals("NameIDFormat")
                && xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:metadata");
        }

        /// <summary>
        /// Gets the XmlElement represented by this object.
        /// </summary>
        /// <param name="xmlDocument"></param>
        /// <returns></returns>
        public override XmlElement GetXml(XmlDocument xmlDocument)
        {
            // The NameIdFormat is an element.
            XmlElement xmlElement = xmlDocument.CreateElement("md", "NameIDFormat", "urn:oasis:names:tc:SAML:2.0:metadata");

            // The format fo the name identifier is the text of the element
            xmlElement.AppendChild(xmlDocument.CreateTextNode(_format));
            // A null format still produces the element, with empty text.
            return xmlElement;
        }

        /// <summary>
        /// Set as given, without the trimming applied when reading from XML.
        /// </summary>
        public string Format
        {
            get { return _format; }
            set { _format = value; }
        }
    }
}

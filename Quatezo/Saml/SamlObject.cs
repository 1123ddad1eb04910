using System.Xml;

namespace Quatezo.Saml
{
    /// <summary>
    /// Base for every SAML element class: it keeps the document a parsed element came from, so signing
    /// and verifying work on the original XML.
    /// </summary>
    public abstract class SamlObject
    {
        protected XmlDocument _document;

        protected SamlObject(XmlElement element)
        {
            if (element != null)
            {
                _document = element.OwnerDocument;
            }
        }

        /// <summary>
        /// The same field under the name some of the classes use.
        /// </summary>
        protected XmlDocument _ownerDocument { get { return _document; } set { _document = value; } }

        public abstract XmlElement GetXml(XmlDocument xmlDocument);

        /// <summary>
        /// Writes the object as the document element of a new document.
        /// </summary>
        public XmlElement GetXml()
        {
            XmlDocument document = SamlUtility.CreateSafeXmlDocument();
            XmlElement element = GetXml(document);
            document.AppendChild(element);
            return element;
        }
    }
}

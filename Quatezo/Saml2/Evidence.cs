/*
 * Keeps a saml:Evidence element exactly as read, and GetXml returns a deep import of it into the
 * target document. Its contents therefore pass through without being parsed.
 */
using System.Xml;
using Quatezo.Saml;

namespace Quatezo.Saml2
{
    /// <summary>
    /// The saml:Evidence element, kept as read (its assertions and references are not parsed).
    /// </summary>
    public class Evidence : SamlObject
    {
        private readonly XmlElement _element;

        public Evidence(XmlElement xmlElement)
            : base(xmlElement)
        {
            if (!IsValid(xmlElement))
            {
                throw new SamlException("The XML is not saml:Evidence.");
            }
            // This is the only constructor, so the field is always set when GetXml runs.
            _element = xmlElement;
        }

        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.LocalName.Equals("Evidence") && xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:assertion");
        }

        public override XmlElement GetXml(XmlDocument xmlDocument)
        {
            return (XmlElement)xmlDocument.ImportNode(_element, true);
        }
    }
}

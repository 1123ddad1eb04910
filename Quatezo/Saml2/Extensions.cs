/*
 * Carries a samlp:Extensions element through unchanged. The element is checked against the
 * protocol namespace, stored, and deeply imported into whatever document GetXml is given.
 */
using System.Xml;
using Quatezo.Saml;

namespace Quatezo.Saml2
{
    /// <summary>
    /// The samlp:Extensions element of a request or response, kept as read.
    /// </summary>
    public class Extensions : SamlObject
    {
        private readonly XmlElement _element;

        public Extensions(XmlElement xmlElement)
            : base(xmlElement)
        {
            if (!IsValid(xmlElement))
            {
                throw new SamlException("The XML is not samlp:Extensions.");
            }
            // This is the only constructor, so GetXml always has an element to import.
            _element = xmlElement;
        }

        public static bool IsValid(XmlElement xmlElement)
        {
            // This element is in the protocol namespace, not the assertion namespace that most
            // elements here use.
            return xmlElement.LocalName.Equals("Extensions") && xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:protocol");
        }

        public override XmlElement GetXml(XmlDocument xmlDocument)
        {
            return (XmlElement)xmlDocument.ImportNode(_element, true);
        }
    }
}

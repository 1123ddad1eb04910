/*
 * Reads the trimmed text of a saml:AssertionIDReference element after checking its local name and
 * namespace, and writes it back as a saml-prefixed element holding one text node. There is only
 * the XML constructor, so every instance starts from parsed XML.
 */
using System.Xml;
using Quatezo.Saml;

namespace Quatezo.Saml1
{
    /// <summary>
    /// The saml:AssertionIDReference element: the AssertionID of an assertion asked for.
    /// </summary>
    public class AssertionIdReference : SamlObject
    {
        private string _reference;

        public AssertionIdReference(XmlElement xmlElement)
            : base(xmlElement)
        {
            if (!IsValid(xmlElement))
            {
                throw new SamlException("The XML is not a SAML 1.1 AssertionIDReference.");
            }
            // InnerText joins all descendant text, so any nested markup would be flattened into
            // the reference.
            _reference = xmlElement.InnerText.Trim();
        }

        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.LocalName.Equals("AssertionIDReference") && xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:1.0:assertion");
        }

        public override XmlElement GetXml(XmlDocument xmlDocument)
        {
            XmlElement xmlElement = xmlDocument.CreateElement("saml", "AssertionIDReference", "urn:oasis:names:tc:SAML:1.0:assertion");
            xmlElement.AppendChild(xmlDocument.CreateTextNode(_reference));
            return xmlElement;
        }

        public string Reference
        {
            get { return _reference; }
        }
    }
}

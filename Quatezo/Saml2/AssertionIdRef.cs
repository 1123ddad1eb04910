/*
 * Wraps a SAML 2.0 AssertionIDRef element, whose only content is the referenced assertion ID as
 * text. Parsing keeps the trimmed inner text, and GetXml writes the value back as a single text
 * node, so surrounding whitespace is not preserved.
 */
using System.Xml;
using Quatezo.Saml;

namespace Quatezo.Saml2
{
    public class AssertionIdRef : SamlObject
    {
        private string _reference;

        public AssertionIdRef()
            : base(null)
        {
        }

        public AssertionIdRef(string reference)
            : base(null)
        {
            _reference = reference;
        }

        public AssertionIdRef(XmlElement xmlElement)
            : base(xmlElement)
        {
            if (!IsValid(xmlElement))
            {
                throw new SamlException(SamlExceptionStatus.XmlIsNotAnAssertionIdRef);
            }

            // InnerText joins all descendant text, so any child markup is flattened into the
            // reference.
            _reference = xmlElement.InnerText.Trim();
        }

        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.LocalName.Equals("AssertionIDRef") &&
                xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:assertion");
        }

        public override XmlElement GetXml(XmlDocument xmlDocument)
        {
            XmlElement assertionIdRefElement = xmlDocument.CreateElement("saml", "AssertionIDRef", "urn:oasis:names:tc:SAML:2.0:assertion");
            assertionIdRefElement.AppendChild(xmlDocument.CreateTextNode(_reference));
            return assertionIdRefElement;
        }

        public string Reference
        {
            get
            {
                return _reference;
            }

            set
            {
                _reference = value;
            }
        }
    }
}

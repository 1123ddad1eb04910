/*
 * Holds the text of a samlp:AssertionArtifact element and writes it back as an element with one
 * text node. The text comes either from parsed XML, after a name and namespace check, or from the
 * caller. Parsing trims surrounding whitespace; the string constructor stores its argument as
 * given.
 */
using System.Xml;
using Quatezo.Saml;

namespace Quatezo.Saml1
{
    /// <summary>
    /// The samlp:AssertionArtifact element of a request: an artifact in its base 64 form.
    /// </summary>
    public class AssertionArtifact : SamlObject
    {
        private string _artifact;

        public AssertionArtifact(string artifact)
            : base(null)
        {
            _artifact = artifact;
        }

        public AssertionArtifact(XmlElement xmlElement)
            : base(xmlElement)
        {
            // IsValid compares local name and namespace exactly, so the same name in the assertion
            // namespace, or any other, is refused with SamlException.
            if (!IsValid(xmlElement))
            {
                throw new SamlException("The XML is not a SAML 1.1 AssertionArtifact.");
            }
            _artifact = xmlElement.InnerText.Trim();
        }

        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.LocalName.Equals("AssertionArtifact") && xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:1.0:protocol");
        }

        public override XmlElement GetXml(XmlDocument xmlDocument)
        {
            XmlElement xmlElement = xmlDocument.CreateElement("samlp", "AssertionArtifact", "urn:oasis:names:tc:SAML:1.0:protocol");
            xmlElement.AppendChild(xmlDocument.CreateTextNode(_artifact));
            return xmlElement;
        }

        public string Artifact
        {
            get { return _artifact; }
        }
    }
}

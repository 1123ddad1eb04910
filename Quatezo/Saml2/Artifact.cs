/*
 * Carries the base 64 text of a SAML 2.0 samlp:Artifact, either given as a string or read from an
 * element, and writes it back as the element's only text node.
 */
using System.Xml;
using Quatezo.Saml;

namespace Quatezo.Saml2
{
    /// <summary>
    /// The samlp:Artifact element of an ArtifactResolve: the artifact's base 64 text.
    /// </summary>
    public class Artifact : SamlObject
    {
        private string _value;

        public Artifact(string value)
            : base(null)
        {
            _value = value;
        }

        public Artifact(XmlElement xmlElement)
            : base(xmlElement)
        {
            if (!IsValid(xmlElement))
            {
                throw new SamlException("The XML is not an Artifact.");
            }
            // The text is trimmed but neither decoded nor checked, so whitespace around the
            // artifact is dropped and any other content is kept as it is.
            _value = xmlElement.InnerText.Trim();
        }

        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.LocalName.Equals("Artifact") && xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:protocol");
        }

        public override XmlElement GetXml(XmlDocument xmlDocument)
        {
            XmlElement xmlElement = xmlDocument.CreateElement("samlp", "Artifact", "urn:oasis:names:tc:SAML:2.0:protocol");
            xmlElement.AppendChild(xmlDocument.CreateTextNode(_value));
            return xmlElement;
        }

        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }
    }
}

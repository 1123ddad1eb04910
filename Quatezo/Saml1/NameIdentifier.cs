/*
 * Holds a SAML 1.1 name identifier, built from three strings or read from an element, and writes
 * it back as a saml:NameIdentifier whose text is the value and whose NameQualifier and Format
 * attributes appear only when set.
 */
using System.Xml;
using Quatezo.Saml;

namespace Quatezo.Saml1
{
    /// <summary>
    /// The saml:NameIdentifier element: the name of a subject, with its qualifier and format.
    /// </summary>
    public class NameIdentifier : SamlObject
    {
        private string _nameQualifier;
        private string _format;
        private string _value;

        public NameIdentifier(string nameQualifier, string format, string value)
            : base(null)
        {
            _nameQualifier = nameQualifier;
            _format = format;
            _value = value;
        }

        public NameIdentifier(XmlElement xmlElement)
            : base(xmlElement)
        {
            if (!IsValid(xmlElement))
            {
                throw new SamlException("The XML is not a SAML 1.1 NameIdentifier.");
            }
            // Absent attributes leave the fields null rather than empty. GetXml then omits them,
            // so a read element round-trips without gaining empty attributes.
            if (xmlElement.HasAttribute("NameQualifier"))
            {
                _nameQualifier = xmlElement.GetAttribute("NameQualifier");
            }
            if (xmlElement.HasAttribute("Format"))
            {
                _format = xmlElement.GetAttribute("Format");
            }
            // InnerText is kept untrimmed and joins all descendant text; for example, a body of "
            // u1 " gives the value " u1 " with its spaces.
            _value = xmlElement.InnerText;
        }

        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.LocalName.Equals("NameIdentifier") && xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:1.0:assertion");
        }

        public override XmlElement GetXml(XmlDocument xmlDocument)
        {
            XmlElement xmlElement = xmlDocument.CreateElement("saml", "NameIdentifier", "urn:oasis:names:tc:SAML:1.0:assertion");
            if (_nameQualifier != null)
            {
                xmlElement.SetAttribute("NameQualifier", _nameQualifier);
            }
            if (_format != null)
            {
                xmlElement.SetAttribute("Format", _format);
            }
            // The value goes in as a text node, so the XML writer escapes any markup characters in
            // it.
            xmlElement.AppendChild(xmlDocument.CreateTextNode(_value));
            return xmlElement;
        }

        public string Value
        {
            get { return _value; }
        }
    }
}

/*
 * Models a saml:AttributeValue as a text value with an optional xsi:type. A value read from XML
 * keeps its element, and GetXml imports that element whole into the target document, so its child
 * markup and attributes carry through. A value built from a type and a string is written as a new
 * element with that type attribute and one text node. ToString returns the text.
 */
using System.Xml;
using Quatezo.Saml;

namespace Quatezo.Saml2
{
    /// <summary>
    /// The saml:AttributeValue element. A parsed value is written back as read; ToString gives its text.
    /// </summary>
    public class AttributeValue : SamlObject
    {
        private const string XsiNamespace = "http://www.w3.org/2001/XMLSchema-instance";

        private readonly string _value;
        private readonly string _xsiType;
        /// <summary>
        /// Only the XML constructor sets this field, and whether it is null decides which path
        /// GetXml takes.
        /// </summary>
        private readonly XmlElement _element;

        public AttributeValue(string xsiType, string value)
            : base(null)
        {
            _xsiType = xsiType;
            _value = value;
        }

        public AttributeValue(XmlElement xmlElement)
            : base(xmlElement)
        {
            if (!IsValid(xmlElement))
            {
                throw new SamlException("The XML is not an AttributeValue.");
            }
            _element = xmlElement;
            // InnerText joins the text of all descendants, so a value that holds child elements
            // reads as their combined text.
            _value = xmlElement.InnerText;
            // GetAttribute returns an empty string when xsi:type is absent, so XsiType is then
            // empty rather than null.
            _xsiType = xmlElement.GetAttribute("type", XsiNamespace);
        }

        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.LocalName.Equals("AttributeValue") && xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:assertion");
        }

        public override XmlElement GetXml(XmlDocument xmlDocument)
        {
            if (_element != null)
            {
                return (XmlElement)xmlDocument.ImportNode(_element, true);
            }

            XmlElement xmlElement = xmlDocument.CreateElement("saml", "AttributeValue", "urn:oasis:names:tc:SAML:2.0:assertion");
            if (!string.IsNullOrEmpty(_xsiType))
            {
                // A type such as xs:string names the XML Schema namespace by its usual prefix.
                if (_xsiType.StartsWith("xs:"))
                {
                    xmlElement.SetAttribute("xmlns:xs", "http://www.w3.org/2001/XMLSchema");
                }
                XmlAttribute typeAttribute = xmlDocument.CreateAttribute("xsi", "type", XsiNamespace);
                typeAttribute.Value = _xsiType;
                xmlElement.SetAttributeNode(typeAttribute);
            }
            xmlElement.AppendChild(xmlDocument.CreateTextNode(_value));
            return xmlElement;
        }

        public string XsiType
        {
            get { return _xsiType; }
        }

        public override string ToString()
        {
            return _value;
        }
    }
}

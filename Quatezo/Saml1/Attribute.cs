/*
 * Models a SAML 1.1 attribute as a name, a namespace and a list of string values. Built from code,
 * it starts with exactly one value. Parsed from XML, it takes one value per direct AttributeValue
 * child in the assertion namespace, in document order, and may end up with none. GetXml writes the
 * two XML attributes and then one AttributeValue element per list entry, so changes made through
 * AttributeValues appear in the output.
 */
using System.Collections.Generic;
using System.Xml;
using Quatezo.Saml;

namespace Quatezo.Saml1
{
    /// <summary>
    /// The saml:Attribute element: AttributeName in AttributeNamespace, with one or more AttributeValue texts.
    /// </summary>
    public class Attribute : SamlObject
    {
        private string _name;
        private string _attributeNamespace;
        private readonly IList<string> _attributeValues = new List<string>();

        public Attribute(string name, string attributeNamespace, string value)
            : base(null)
        {
            _name = name;
            _attributeNamespace = attributeNamespace;
            _attributeValues.Add(value);
        }

        public Attribute(XmlElement xmlElement)
            : base(xmlElement)
        {
            if (!IsValid(xmlElement))
            {
                throw new SamlException("The XML is not a SAML 1.1 Attribute.");
            }
            // GetAttribute returns an empty string rather than null when the XML attribute is
            // absent, so neither field is null after parsing.
            _name = xmlElement.GetAttribute("AttributeName");
            _attributeNamespace = xmlElement.GetAttribute("AttributeNamespace");
            foreach (XmlNode childNode in xmlElement.ChildNodes)
            {
                // Other children, such as text or elements in other namespaces, are skipped.
                // InnerText is kept untrimmed, unlike in the artifact and reference classes.
                if (childNode is XmlElement && childNode.LocalName == "AttributeValue" && childNode.NamespaceURI == "urn:oasis:names:tc:SAML:1.0:assertion")
                {
                    _attributeValues.Add(childNode.InnerText);
                }
            }
        }

        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.LocalName.Equals("Attribute") && xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:1.0:assertion");
        }

        public override XmlElement GetXml(XmlDocument xmlDocument)
        {
            XmlElement xmlElement = xmlDocument.CreateElement("saml", "Attribute", "urn:oasis:names:tc:SAML:1.0:assertion");
            xmlElement.SetAttribute("AttributeName", _name);
            xmlElement.SetAttribute("AttributeNamespace", _attributeNamespace);
            foreach (string attributeValue in _attributeValues)
            {
                XmlElement valueElement = xmlDocument.CreateElement("saml", "AttributeValue", "urn:oasis:names:tc:SAML:1.0:assertion");
                valueElement.AppendChild(xmlDocument.CreateTextNode(attributeValue));
                xmlElement.AppendChild(valueElement);
            }
            return xmlElement;
        }

        public string Name
        {
            get { return _name; }
        }

        public IList<string> AttributeValues
        {
            get { return _attributeValues; }
        }
    }
}

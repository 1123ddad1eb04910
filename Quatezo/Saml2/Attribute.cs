/*
 * Models a SAML 2.0 saml:Attribute with its Name, optional NameFormat and FriendlyName, and an
 * ordered list of AttributeValue objects. Attributes built in code start with at most one value,
 * while parsed ones collect every AttributeValue child in document order. GetXml writes the Name,
 * then the optional attributes when they are non-empty, then one child per value.
 */
using System.Collections.Generic;
using System.Xml;
using Quatezo.Saml;

namespace Quatezo.Saml2
{
    /// <summary>
    /// The saml:Attribute element: name, name format, friendly name and values.
    /// </summary>
    public class Attribute : SamlObject
    {
        private string _name;
        private string _nameFormat;
        private string _friendlyName;
        private readonly IList<AttributeValue> _values = new List<AttributeValue>();

        /// <summary>
        /// Chains to the five-argument constructor with a null xsi:type.
        /// </summary>
        public Attribute(string name, string nameFormat, string friendlyName, string value)
            : this(name, nameFormat, friendlyName, null, value)
        {
        }

        /// <summary>
        /// An attribute with one value of the xsi:type given (none if null).
        /// </summary>
        public Attribute(string name, string nameFormat, string friendlyName, string xsiType, string value)
            : base(null)
        {
            _name = name;
            _nameFormat = nameFormat;
            _friendlyName = friendlyName;
            // A null value leaves the list empty, giving an attribute with no AttributeValue
            // children.
            if (value != null)
            {
                _values.Add(new AttributeValue(xsiType, value));
            }
        }

        public Attribute(XmlElement xmlElement)
            : base(xmlElement)
        {
            if (!IsValid(xmlElement))
            {
                throw new SamlException("The XML is not an Attribute.");
            }
            // Name is read with GetAttribute, so a missing Name gives an empty string, while the
            // two optional attributes stay null when absent.
            _name = xmlElement.GetAttribute("Name");
            if (xmlElement.HasAttribute("NameFormat"))
            {
                _nameFormat = xmlElement.GetAttribute("NameFormat");
            }
            if (xmlElement.HasAttribute("FriendlyName"))
            {
                _friendlyName = xmlElement.GetAttribute("FriendlyName");
            }
            foreach (XmlNode childNode in xmlElement.ChildNodes)
            {
                // Non-element nodes and children that are not AttributeValue elements are skipped.
                if (childNode is XmlElement && AttributeValue.IsValid((XmlElement)childNode))
                {
                    _values.Add(new AttributeValue((XmlElement)childNode));
                }
            }
        }

        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.LocalName.Equals("Attribute") && xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:assertion");
        }

        public override XmlElement GetXml(XmlDocument xmlDocument)
        {
            XmlElement xmlElement = xmlDocument.CreateElement("saml", "Attribute", "urn:oasis:names:tc:SAML:2.0:assertion");
            // Name is written unconditionally, even when it is empty.
            xmlElement.SetAttribute("Name", _name);
            // Null and empty are both treated as unset, so an element read with NameFormat="" is
            // written back without a NameFormat attribute.
            if (!string.IsNullOrEmpty(_nameFormat))
            {
                xmlElement.SetAttribute("NameFormat", _nameFormat);
            }
            if (!string.IsNullOrEmpty(_friendlyName))
            {
                xmlElement.SetAttribute("FriendlyName", _friendlyName);
            }
            foreach (AttributeValue value in _values)
            {
                xmlElement.AppendChild(value.GetXml(xmlDocument));
            }
            return xmlElement;
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string NameFormat
        {
            get { return _nameFormat; }
            set { _nameFormat = value; }
        }

        public string FriendlyName
        {
            get { return _friendlyName; }
            set { _friendlyName = value; }
        }

        public IList<AttributeValue> Values
        {
            // The live list is returned, so values are added or removed here and GetXml picks them
            // up.
            get { return _values; }
        }
    }
}

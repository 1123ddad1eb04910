/*
 * Parses a SAML 2.0 AttributeStatement element into one ordered list that mixes plain and
 * encrypted attribute objects, and writes that list back out as a new saml:AttributeStatement
 * element. The XML constructor checks the element with IsValid and then walks its direct children.
 * GetXml asks each held object for its own XML, in list order. UnencryptedAttributes filters the
 * same list each time it is read.
 */
using System.Collections.Generic;
using System.Xml;
using Quatezo.Saml;

namespace Quatezo.Saml2
{
    /// <summary>
    /// The saml:AttributeStatement element; its attributes are Attribute and EncryptedAttribute objects.
    /// </summary>
    public class AttributeStatement : Statement
    {
        /// <summary>
        /// Holds Attribute and EncryptedAttribute objects in document order. The Attributes
        /// property returns this same list, so changes a caller makes to it appear in the next
        /// GetXml.
        /// </summary>
        private readonly IList<SamlObject> _attributes = new List<SamlObject>();

        public AttributeStatement()
            : base(null)
        {
        }

        public AttributeStatement(XmlElement xmlElement)
            : base(xmlElement)
        {
            if (!IsValid(xmlElement))
            {
                throw new SamlException("The XML is not an AttributeStatement.");
            }
            // Child elements of neither kind, and non-element nodes such as text or comments, are
            // dropped and do not come back out of GetXml.
            foreach (XmlNode childNode in xmlElement.ChildNodes)
            {
                XmlElement childElement = childNode as XmlElement;
                if (childElement != null && Attribute.IsValid(childElement))
                {
                    _attributes.Add(new Attribute(childElement));
                }
                else if (childElement != null && EncryptedAttribute.IsValid(childElement))
                {
                    _attributes.Add(new EncryptedAttribute(childElement));
                }
            }
        }

        public static bool IsValid(XmlElement xmlElement)
        {
            // Both the local name and the namespace must match exactly, case included; the prefix
            // is not checked.
            return xmlElement.LocalName.Equals("AttributeStatement") && xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:assertion");
        }

        public override XmlElement GetXml(XmlDocument xmlDocument)
        {
            XmlElement xmlElement = xmlDocument.CreateElement("saml", "AttributeStatement", "urn:oasis:names:tc:SAML:2.0:assertion");
            foreach (SamlObject attribute in _attributes)
            {
                xmlElement.AppendChild(attribute.GetXml(xmlDocument));
            }
            return xmlElement;
        }

        public IList<SamlObject> Attributes
        {
            get { return _attributes; }
        }

        /// <summary>
        /// The attributes that are not encrypted.
        /// </summary>
        public IList<Attribute> UnencryptedAttributes
        {
            get
            {
                // A new list is built on each read, so adding to or removing from the result
                // leaves the statement unchanged.
                IList<Attribute> attributes = new List<Attribute>();
                foreach (SamlObject attribute in _attributes)
                {
                    if (attribute is Attribute)
                    {
                        attributes.Add((Attribute)attribute);
                    }
                }
                return attributes;
            }
        }
    }
}

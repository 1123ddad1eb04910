using System.Collections.Generic;
using System.Xml;
using Quatezo.Saml;

namespace Quatezo.Saml2.Metadata
{
    /// <summary>
    /// Base for the metadata elements that hold others (entities, entity and role descriptors, attribute consuming
    /// services). It keeps the element's name and attributes as read and its child elements in document order, each
    /// as the object of the class that models it or, where no class does, as the XML read.
    /// </summary>
    public abstract class MetadataElement : SamlObject
    {
        private string _name;
        private readonly IList<XmlAttribute> _attributes = new List<XmlAttribute>();
        private readonly IList<object> _children = new List<object>();

        protected MetadataElement(XmlElement xmlElement)
            : base(xmlElement)
        {
        }

        /// <summary>
        /// Reads the element; called by the derived constructor once it has checked the element.
        /// </summary>
        protected void Read(XmlElement xmlElement)
        {
            _name = xmlElement.Name;
            foreach (XmlAttribute attribute in xmlElement.Attributes)
            {
                _attributes.Add(attribute);
            }
            // Text, comments and white space between the children are not kept.
            foreach (XmlNode childNode in xmlElement.ChildNodes)
            {
                if (childNode is XmlElement)
                {
                    SamlObject child = ReadChild((XmlElement)childNode);
                    _children.Add(child != null ? child : childNode);
                }
            }
        }

        /// <summary>
        /// The object of the class that models the child, or null to keep it as XML.
        /// </summary>
        protected abstract SamlObject ReadChild(XmlElement childElement);

        public override XmlElement GetXml(XmlDocument xmlDocument)
        {
            XmlElement xmlElement = xmlDocument.CreateElement(_name, "urn:oasis:names:tc:SAML:2.0:metadata");
            foreach (XmlAttribute attribute in _attributes)
            {
                xmlElement.Attributes.Append((XmlAttribute)xmlDocument.ImportNode(attribute, true));
            }
            foreach (object child in _children)
            {
                xmlElement.AppendChild(child is SamlObject ? ((SamlObject)child).GetXml(xmlDocument) : xmlDocument.ImportNode((XmlNode)child, true));
            }
            return xmlElement;
        }
    }
}

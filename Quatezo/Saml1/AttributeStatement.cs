/*
 * Holds a saml:AttributeStatement, made of the subject handled by SubjectStatement and a list of
 * Attribute objects. Parsing keeps each direct child that Attribute.IsValid accepts, in document
 * order. GetXml writes the subject first through AppendSubject and the attributes after it, the
 * order SAML 1.1 gives this element's content.
 */
using System.Collections.Generic;
using System.Xml;
using Quatezo.Saml;

namespace Quatezo.Saml1
{
    /// <summary>
    /// The saml:AttributeStatement element: a Subject and its attributes.
    /// </summary>
    public class AttributeStatement : SubjectStatement
    {
        private readonly IList<Attribute> _attributes = new List<Attribute>();

        /// <summary>
        /// Starts with an empty attribute list; callers fill Attributes before calling GetXml.
        /// </summary>
        public AttributeStatement()
            : base(null)
        {
        }

        public AttributeStatement(XmlElement xmlElement)
            : base(xmlElement)
        {
            if (!IsValid(xmlElement))
            {
                throw new SamlException("The XML is not a SAML 1.1 AttributeStatement.");
            }
            foreach (XmlNode childNode in xmlElement.ChildNodes)
            {
                // Non-attribute children, such as the Subject, are skipped here.
                if (childNode is XmlElement && Attribute.IsValid((XmlElement)childNode))
                {
                    _attributes.Add(new Attribute((XmlElement)childNode));
                }
            }
        }

        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.LocalName.Equals("AttributeStatement") && xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:1.0:assertion");
        }

        public override XmlElement GetXml(XmlDocument xmlDocument)
        {
            XmlElement xmlElement = xmlDocument.CreateElement("saml", "AttributeStatement", "urn:oasis:names:tc:SAML:1.0:assertion");
            AppendSubject(xmlElement, xmlDocument);
            foreach (Attribute attribute in _attributes)
            {
                // Each attribute builds its element in the same target document, so it can be
                // appended without importing.
                xmlElement.AppendChild(attribute.GetXml(xmlDocument));
            }
            return xmlElement;
        }

        public IList<Attribute> Attributes
        {
            get { return _attributes; }
        }
    }
}

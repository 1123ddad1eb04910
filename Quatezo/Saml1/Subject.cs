/*
 * Holds a SAML 1.1 subject made of an optional NameIdentifier and an optional SubjectConfirmation,
 * either passed in or parsed from the element's children. Parsing passes each recognised child to
 * the matching class's IsValid check and constructor. GetXml asks each present part for its own
 * element and nests them under a new saml:Subject.
 */
using System.Xml;
using Quatezo.Saml;

namespace Quatezo.Saml1
{
    /// <summary>
    /// The saml:Subject element: a NameIdentifier, a SubjectConfirmation, or both.
    /// </summary>
    public class Subject : SamlObject
    {
        private NameIdentifier _nameIdentifier;
        private SubjectConfirmation _subjectConfirmation;

        public Subject(NameIdentifier nameIdentifier, SubjectConfirmation subjectConfirmation)
            : base(null)
        {
            // Either argument may be null, in which case GetXml writes only the other; with both
            // null it writes an empty Subject element.
            _nameIdentifier = nameIdentifier;
            _subjectConfirmation = subjectConfirmation;
        }

        public Subject(XmlElement xmlElement)
            : base(xmlElement)
        {
            if (!IsValid(xmlElement))
            {
                throw new SamlException("The XML is not a SAML 1.1 Subject.");
            }
            foreach (XmlNode childNode in xmlElement.ChildNodes)
            {
                XmlElement childElement = childNode as XmlElement;
                if (childElement == null)
                {
                    continue;
                }
                // If a kind of child appears twice, the later one overwrites the earlier, and
                // unrecognised children are ignored.
                if (NameIdentifier.IsValid(childElement))
                {
                    _nameIdentifier = new NameIdentifier(childElement);
                }
                else if (SubjectConfirmation.IsValid(childElement))
                {
                    _subjectConfirmation = new SubjectConfirmation(childElement);
                }
            }
        }

        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.LocalName.Equals("Subject") && xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:1.0:assertion");
        }

        public override XmlElement GetXml(XmlDocument xmlDocument)
        {
            XmlElement xmlElement = xmlDocument.CreateElement("saml", "Subject", "urn:oasis:names:tc:SAML:1.0:assertion");
            // NameIdentifier is always written before SubjectConfirmation, whatever order the
            // source element had.
            if (_nameIdentifier != null)
            {
                xmlElement.AppendChild(_nameIdentifier.GetXml(xmlDocument));
            }
            if (_subjectConfirmation != null)
            {
                xmlElement.AppendChild(_subjectConfirmation.GetXml(xmlDocument));
            }
            return xmlElement;
        }

        /// <summary>
        /// The subject as XML.
        /// </summary>
        public override string ToString()
        {
            return GetXml().OuterXml;
        }

        public NameIdentifier NameIdentifier
        {
            // Only the name part is exposed; the SubjectConfirmation can be reached only through
            // the written XML.
            get { return _nameIdentifier; }
        }
    }
}

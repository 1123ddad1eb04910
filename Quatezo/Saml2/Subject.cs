/*
 * Models the Subject of an assertion: one identifier and a list of subject confirmations. Reading
 * sorts each direct child element. A NameID is parsed, a SubjectConfirmation is added to the list,
 * and any other element is stored raw as the other identifier, with the last one winning. GetXml
 * writes the NameID if there is one, otherwise the raw identifier, then the confirmations in
 * order.
 */
using System.Collections.Generic;
using System.Xml;
using Quatezo.Saml;

namespace Quatezo.Saml2
{
    /// <summary>
    /// The saml:Subject element: a NameID (a BaseID or EncryptedID is kept as read) and subject confirmations.
    /// </summary>
    public class Subject : SamlObject
    {
        private NameId _nameId;
        /// <summary>
        /// Any child that is neither a NameID nor a SubjectConfirmation ends up here, so this can
        /// hold a BaseID, an EncryptedID or any other element.
        /// </summary>
        private XmlElement _otherId;
        private readonly IList<SubjectConfirmation> _subjectConfirmations = new List<SubjectConfirmation>();

        public Subject(NameId nameId)
            : base(null)
        {
            _nameId = nameId;
        }

        public Subject(XmlElement xmlElement)
            : base(xmlElement)
        {
            if (!IsValid(xmlElement))
            {
                throw new SamlException("The XML is not a Subject.");
            }

            foreach (XmlNode childNode in xmlElement.ChildNodes)
            {
                XmlElement childElement = childNode as XmlElement;
                if (childElement == null)
                {
                    continue;
                }
                if (NameId.IsValid(childElement))
                {
                    _nameId = new NameId(childElement);
                }
                else if (SubjectConfirmation.IsValid(childElement))
                {
                    _subjectConfirmations.Add(new SubjectConfirmation(childElement));
                }
                else
                {
                    _otherId = childElement;
                }
            }
        }

        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.LocalName.Equals("Subject") && xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:assertion");
        }

        public override XmlElement GetXml(XmlDocument xmlDocument)
        {
            XmlElement xmlElement = xmlDocument.CreateElement("saml", "Subject", "urn:oasis:names:tc:SAML:2.0:assertion");
            // When both a NameID and another identifier were read, only the NameID is written and
            // the other is dropped.
            if (_nameId != null)
            {
                xmlElement.AppendChild(_nameId.GetXml(xmlDocument));
            }
            else if (_otherId != null)
            {
                xmlElement.AppendChild(xmlDocument.ImportNode(_otherId, true));
            }
            // Confirmations are written after the identifier, in the order they sit in the list.
            foreach (SubjectConfirmation subjectConfirmation in _subjectConfirmations)
            {
                xmlElement.AppendChild(subjectConfirmation.GetXml(xmlDocument));
            }
            return xmlElement;
        }

        public NameId NameId
        {
            get { return _nameId; }
            set { _nameId = value; }
        }

        public IList<SubjectConfirmation> SubjectConfirmations
        {
            get { return _subjectConfirmations; }
        }
    }
}

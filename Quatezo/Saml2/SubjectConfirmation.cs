/*
 * Maps a saml:SubjectConfirmation element to an object and back. Reading checks the element's name
 * and namespace, stores Method, and keeps every child element as it was read. GetXml rebuilds the
 * element in a target document from Method and deep copies of those children, so the children pass
 * through unchanged.
 */
using System.Collections.Generic;
using System.Xml;
using Quatezo.Saml;

namespace Quatezo.Saml2
{
    /// <summary>
    /// The saml:SubjectConfirmation element: its Method, and its identifier and SubjectConfirmationData as read.
    /// </summary>
    public class SubjectConfirmation : SamlObject
    {
        private string _method;
        /// <summary>
        /// Child elements in document order. Only the XML constructor fills this list, so an
        /// instance built from a method name writes no children.
        /// </summary>
        private readonly IList<XmlElement> _children = new List<XmlElement>();

        public SubjectConfirmation(string method)
            : base(null)
        {
            _method = method;
        }

        public SubjectConfirmation(XmlElement xmlElement)
            : base(xmlElement)
        {
            if (!IsValid(xmlElement))
            {
                throw new SamlException("The XML is not a SubjectConfirmation.");
            }
            // GetAttribute gives an empty string, not null, when Method is absent.
            _method = xmlElement.GetAttribute("Method");
            foreach (XmlNode childNode in xmlElement.ChildNodes)
            {
                if (childNode is XmlElement)
                {
                    _children.Add((XmlElement)childNode);
                }
            }
        }

        public static bool IsValid(XmlElement xmlElement)
        {
            // Only the local name and namespace are compared, so any prefix is accepted.
            return xmlElement.LocalName.Equals("SubjectConfirmation") && xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:assertion");
        }

        public override XmlElement GetXml(XmlDocument xmlDocument)
        {
            XmlElement xmlElement = xmlDocument.CreateElement("saml", "SubjectConfirmation", "urn:oasis:names:tc:SAML:2.0:assertion");
            xmlElement.SetAttribute("Method", _method);
            foreach (XmlElement child in _children)
            {
                xmlElement.AppendChild(xmlDocument.ImportNode(child, true));
            }
            return xmlElement;
        }

        public string Method
        {
            get { return _method; }
            set { _method = value; }
        }
    }
}

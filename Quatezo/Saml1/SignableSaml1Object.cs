using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.Xml;
using System.Xml;
using Quatezo.Saml;

namespace Quatezo.Saml1
{
    /// <summary>
    /// Base for signable SAML 1.1 objects (assertion, request, response): the ID attribute (AssertionID,
    /// RequestID or ResponseID), MajorVersion, MinorVersion and IssueInstant they share. The signature
    /// references the ID, and each subclass says where the ds:Signature goes.
    /// </summary>
    public abstract class SignableSaml1Object : SignableSamlObject
    {
        private readonly string _idAttributeName;
        private readonly XmlElement _element;
        private string _id;
        private string _majorVersion;
        private string _minorVersion;
        private DateTime _issueInstant = DateTime.MinValue;

        /// <summary>
        /// A new object (null element) gets a generated ID, version 1.1 and the current UTC time; a parsed one
        /// keeps what its element has.
        /// </summary>
        protected SignableSaml1Object(XmlElement element, string idAttributeName)
            : base(element)
        {
            _idAttributeName = idAttributeName;
            _element = element;
            if (element == null)
            {
                _id = SamlSettings.IdentifierGenerator.Generate();
                _majorVersion = "1";
                _minorVersion = "1";
                _issueInstant = DateTime.UtcNow;
                return;
            }
            _id = element.GetAttribute(idAttributeName).Trim();
            _majorVersion = element.GetAttribute("MajorVersion");
            _minorVersion = element.GetAttribute("MinorVersion");
            if (element.HasAttribute("IssueInstant"))
            {
                _issueInstant = Tools.FromSamlDateStringToDateTime(element.GetAttribute("IssueInstant").Trim());
            }
        }

        /// <summary>
        /// Writes the ID, MajorVersion, MinorVersion and IssueInstant attributes.
        /// </summary>
        protected void SetCommonAttributes(XmlElement xmlElement)
        {
            xmlElement.SetAttribute(_idAttributeName, _id);
            xmlElement.SetAttribute("MajorVersion", _majorVersion);
            xmlElement.SetAttribute("MinorVersion", _minorVersion);
            if (_issueInstant != DateTime.MinValue)
            {
                xmlElement.SetAttribute("IssueInstant", Tools.FromDateTimeToSamlDateString(_issueInstant));
            }
        }

        public override string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        protected override string DefaultInclusiveNamespacesPrefixList
        {
            get { return "#default saml samlp ds xsd xsi"; }
        }

        /// <summary>
        /// A SignedXml over a private copy of the element (the one read, or for a new object its XML), whitespace and
        /// the namespaces in scope included: the enveloped signature of an element inside a signed document, such as
        /// an assertion in a response, checks only in a document of its own. A signature read from the element is
        /// taken from the copy; any other signature of the element (an old one when signing, or the one Sign made and
        /// ExportSignature put there) is left out of it.
        /// </summary>
        protected override SignedXml CreateSignedXml()
        {
            XmlElement element = _element ?? GetXml();
            XmlDocument document = SamlUtility.CreateSafeXmlDocument();
            XmlElement copy = (XmlElement)document.AppendChild(document.ImportNode(element, true));
            for (XmlNode parent = element.ParentNode; parent is XmlElement; parent = parent.ParentNode)
            {
                foreach (XmlAttribute attribute in parent.Attributes)
                {
                    if ((attribute.Prefix == "xmlns" || attribute.Name == "xmlns") && !copy.HasAttribute(attribute.Name))
                    {
                        copy.SetAttributeNode((XmlAttribute)document.ImportNode(attribute, true));
                    }
                }
            }
            bool signatureRead = _signatureElement != null && _signatureElement.ParentNode == element;
            foreach (XmlNode childNode in new List<XmlNode>(copy.ChildNodes.Cast<XmlNode>()))
            {
                if (childNode is XmlElement && IsSignatureElement((XmlElement)childNode))
                {
                    if (signatureRead)
                    {
                        _signatureElement = (XmlElement)childNode;
                    }
                    else
                    {
                        copy.RemoveChild(childNode);
                    }
                }
            }
            return new SignedXmlWithAgnosticId(document);
        }
    }
}

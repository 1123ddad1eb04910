using System;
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

        protected override SignedXml CreateSignedXml()
        {
            // A parsed object is signed and verified in the document it was read from, whitespace included.
            if (_document == null)
            {
                XmlElement element = GetXml();
                _document = element.OwnerDocument;
            }
            return new SignedXmlWithAgnosticId(_document);
        }
    }
}

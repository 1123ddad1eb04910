/*
 * Reads and writes a SAML 1.1 assertion. Parsing checks the element's name and namespace, takes
 * the Issuer attribute, and sorts the children into the signature, the conditions, and the
 * authentication and attribute statements. GetXml writes them back in schema order with the
 * signature last, and ExportSignature, through the overridden preceding node, also puts a new
 * signature after the last child. The base class handles the AssertionID, the versions and the
 * IssueInstant.
 */
using System.Collections.Generic;
using System.Xml;
using Quatezo.Saml;

namespace Quatezo.Saml1
{
    /// <summary>
    /// The saml:Assertion element of SAML 1.1: MajorVersion, MinorVersion, AssertionID, Issuer and IssueInstant,
    /// then Conditions, the statements and, last, the ds:Signature.
    /// </summary>
    public class Assertion : SignableSaml1Object
    {
        private string _issuer;
        private Conditions _conditions;
        private readonly IList<Statement> _statements = new List<Statement>();

        /// <summary>
        /// A new assertion gets its ID, version 1.1 and issue instant from the base constructor;
        /// the issuer, conditions and statements start empty.
        /// </summary>
        public Assertion()
            : base(null, "AssertionID")
        {
        }

        public Assertion(XmlElement xmlElement)
            : base(xmlElement, "AssertionID")
        {
            // This check runs after the base constructor has already read the common attributes,
            // so a wrong element is only rejected here, with a SamlException.
            if (!IsValid(xmlElement))
            {
                throw new SamlException("The XML is not a SAML 1.1 assertion.");
            }
            _issuer = xmlElement.GetAttribute("Issuer");

            // Children of other kinds (Advice, other statements) are not kept.
            foreach (XmlNode childNode in xmlElement.ChildNodes)
            {
                XmlElement childElement = childNode as XmlElement;
                if (childElement == null)
                {
                    continue;
                }
                // The signature is kept as the element itself, in the parsed document, so the base
                // class can find it there when verifying.
                if (IsSignatureElement(childElement))
                {
                    _signatureElement = childElement;
                }
                else if (Conditions.IsValid(childElement))
                {
                    // If an element had more than one Conditions child, the last one read would be
                    // kept.
                    _conditions = new Conditions(childElement);
                }
                else if (AuthenticationStatement.IsValid(childElement))
                {
                    _statements.Add(new AuthenticationStatement(childElement));
                }
                else if (AttributeStatement.IsValid(childElement))
                {
                    _statements.Add(new AttributeStatement(childElement));
                }
            }
        }

        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.LocalName.Equals("Assertion") && xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:1.0:assertion");
        }

        public override XmlElement GetXml(XmlDocument xmlDocument)
        {
            XmlElement xmlElement = xmlDocument.CreateElement("saml", "Assertion", "urn:oasis:names:tc:SAML:1.0:assertion");
            // Sets AssertionID, MajorVersion, MinorVersion and IssueInstant before the Issuer.
            SetCommonAttributes(xmlElement);
            xmlElement.SetAttribute("Issuer", _issuer);
            if (_conditions != null)
            {
                xmlElement.AppendChild(_conditions.GetXml(xmlDocument));
            }
            foreach (Statement statement in _statements)
            {
                xmlElement.AppendChild(statement.GetXml(xmlDocument));
            }
            if (SignatureElement != null)
            {
                // The signature belongs to another document, so it is imported into this one
                // before being appended as the last child.
                xmlElement.AppendChild(xmlDocument.ImportNode(SignatureElement, true));
            }
            return xmlElement;
        }

        /// <summary>
        /// The signature is the last child of a SAML 1.1 assertion.
        /// </summary>
        protected override XmlNode GetSignaturePrecedingNode(XmlElement xmlElement)
        {
            // ExportSignature first removes any old signature, so the new one goes after whatever
            // is then the last child.
            return xmlElement.LastChild;
        }

        public string Issuer
        {
            get { return _issuer; }
            set { _issuer = value; }
        }

        public Conditions Conditions
        {
            get { return _conditions; }
            set { _conditions = value; }
        }

        public IList<Statement> Statements
        {
            // The list itself is returned, so adding to it changes what GetXml writes.
            get { return _statements; }
        }
    }
}

/*
 * Represents a SAML Response whose assertions are kept in one list in document order, as plain and
 * encrypted assertion objects. The XML constructor lets the base read the common response fields
 * and then checks the element. Each Assertion child is wrapped after being copied into a document
 * of its own; each EncryptedAssertion child is wrapped as it is. Signing needs an owner document,
 * which CreateSignedXml builds from the response if none is set. GetAssertions and
 * GetEncryptedAssertions filter the shared list into new lists, so adding to their results leaves
 * the response unchanged.
 */
using System.Collections.Generic;
using System.Security.Cryptography.Xml;
using System.Xml;
using Quatezo.Saml;

namespace Quatezo.Saml2
{
    /// <summary>
    /// The samlp:Response element; its assertions are Assertion and EncryptedAssertion objects, in order.
    /// </summary>
    public class Response : StatusResponseType
    {
        /// <summary>
        /// This list holds Assertion and EncryptedAssertion items. The Assertions property returns
        /// this same list, so changes made through it show up in GetXml.
        /// </summary>
        private readonly IList<SamlObject> _assertions = new List<SamlObject>();

        public Response()
        {
        }

        public Response(XmlElement xmlElement)
            : base(xmlElement)
        {
            if (!IsValid(xmlElement))
            {
                throw new SamlException("The XML is not a Response.");
            }
            foreach (XmlNode childNode in xmlElement.ChildNodes)
            {
                XmlElement childElement = childNode as XmlElement;
                // Text, comments and other non-element nodes give a null childElement and are
                // skipped.
                if (childElement != null && Assertion.IsValid(childElement))
                {
                    // Read from a copy in a document of its own, so its signature verifies apart from the
                    // response's (Mono's enveloped-signature transform fails on a signature nested after another).
                    _assertions.Add(new Assertion(Tools.MakeXmlElement(childElement)));
                }
                else if (childElement != null && EncryptedAssertion.IsValid(childElement))
                {
                    _assertions.Add(new EncryptedAssertion(childElement));
                }
            }
        }

        protected override SignedXml CreateSignedXml()
        {
            // Without a document, GetXml() builds the response XML, and its owner document becomes
            // the one the signature is computed over. Later calls reuse it.
            if (_document == null)
            {
                XmlElement element = GetXml();
                _document = element.OwnerDocument;
            }
            return new AuthnResponseSignedXml(_document);
        }

        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.LocalName.Equals("Response") && xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:protocol");
        }

        public override XmlElement GetXml(XmlDocument xmlDocument)
        {
            XmlElement xmlElement = xmlDocument.CreateElement("samlp", "Response", "urn:oasis:names:tc:SAML:2.0:protocol");
            // UpdateXml from the base type writes the common status-response content first; the
            // assertions are appended after it.
            UpdateXml(xmlElement);
            foreach (SamlObject assertion in _assertions)
            {
                xmlElement.AppendChild(assertion.GetXml(xmlDocument));
            }
            return xmlElement;
        }

        public IList<SamlObject> Assertions
        {
            get { return _assertions; }
        }

        public IList<Assertion> GetAssertions()
        {
            IList<Assertion> assertions = new List<Assertion>();
            foreach (SamlObject assertion in _assertions)
            {
                if (assertion is Assertion)
                {
                    assertions.Add((Assertion)assertion);
                }
            }
            return assertions;
        }

        public IList<EncryptedAssertion> GetEncryptedAssertions()
        {
            IList<EncryptedAssertion> encryptedAssertions = new List<EncryptedAssertion>();
            foreach (SamlObject assertion in _assertions)
            {
                if (assertion is EncryptedAssertion)
                {
                    encryptedAssertions.Add((EncryptedAssertion)assertion);
                }
            }
            return encryptedAssertions;
        }
    }
}

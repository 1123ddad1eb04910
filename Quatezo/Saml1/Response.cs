/*
 * Represents a SAML 1.1 protocol response on top of the SignableSaml1Object base, which supplies
 * the ResponseID, versions and IssueInstant. The XML constructor reads the optional InResponseTo
 * and Recipient attributes, then sorts the children into the signature, a single Status and an
 * ordered list of assertions. GetXml writes them back in the fixed order of attributes, signature,
 * Status and assertions, whatever order they were read in.
 */
using System.Collections.Generic;
using System.Xml;
using Quatezo.Saml;

namespace Quatezo.Saml1
{
    /// <summary>
    /// The samlp:Response element of SAML 1.1: ResponseID, InResponseTo, MajorVersion, MinorVersion,
    /// IssueInstant and Recipient, then the ds:Signature, the Status and the assertions.
    /// </summary>
    public class Response : SignableSaml1Object
    {
        /// <summary>
        /// Both optional attributes stay null when absent and are written back only when non-null.
        /// </summary>
        private string _inResponseTo;
        private string _recipient;
        private Status _status;
        private readonly IList<Assertion> _assertions = new List<Assertion>();

        /// <summary>
        /// A new response gets a generated ResponseID, version 1.1 and the current UTC IssueInstant
        /// from the base, with no InResponseTo, Recipient, Status or assertions.
        /// </summary>
        public Response()
            : base(null, "ResponseID")
        {
        }

        public Response(XmlElement xmlElement)
            : base(xmlElement, "ResponseID")
        {
            if (!IsValid(xmlElement))
            {
                throw new SamlException("The XML is not a SAML 1.1 response.");
            }
            if (xmlElement.HasAttribute("InResponseTo"))
            {
                // Only InResponseTo is trimmed; Recipient is kept exactly as read.
                _inResponseTo = xmlElement.GetAttribute("InResponseTo").Trim();
            }
            if (xmlElement.HasAttribute("Recipient"))
            {
                _recipient = xmlElement.GetAttribute("Recipient");
            }

            foreach (XmlNode childNode in xmlElement.ChildNodes)
            {
                XmlElement childElement = childNode as XmlElement;
                if (childElement == null)
                {
                    continue;
                }
                if (IsSignatureElement(childElement))
                {
                    _signatureElement = childElement;
                }
                else if (Status.IsValid(childElement))
                {
                    // A later Status child replaces an earlier one, while assertions accumulate in
                    // document order.
                    _status = new Status(childElement);
                }
                else if (Assertion.IsValid(childElement))
                {
                    _assertions.Add(new Assertion(childElement));
                }
            }
        }

        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.LocalName.Equals("Response") && xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:1.0:protocol");
        }

        public override XmlElement GetXml(XmlDocument xmlDocument)
        {
            XmlElement xmlElement = xmlDocument.CreateElement("samlp", "Response", "urn:oasis:names:tc:SAML:1.0:protocol");
            SetCommonAttributes(xmlElement);
            if (_inResponseTo != null)
            {
                xmlElement.SetAttribute("InResponseTo", _inResponseTo);
            }
            if (_recipient != null)
            {
                xmlElement.SetAttribute("Recipient", _recipient);
            }
            if (SignatureElement != null)
            {
                // The stored signature is deep-copied into the target document and appended before
                // the Status, making it the first child.
                xmlElement.AppendChild(xmlDocument.ImportNode(SignatureElement, true));
            }
            // A response built in code has no Status until one is set, and until then no Status is
            // written.
            if (_status != null)
            {
                xmlElement.AppendChild(_status.GetXml(xmlDocument));
            }
            foreach (Assertion assertion in _assertions)
            {
                xmlElement.AppendChild(assertion.GetXml(xmlDocument));
            }
            return xmlElement;
        }

        /// <summary>
        /// The signature is the first child of a SAML 1.1 response.
        /// </summary>
        protected override XmlNode GetSignaturePrecedingNode(XmlElement xmlElement)
        {
            return null;
        }

        public string InResponseTo
        {
            get { return _inResponseTo; }
            set { _inResponseTo = value; }
        }

        public Status Status
        {
            get { return _status; }
            set { _status = value; }
        }

        public IList<Assertion> Assertions
        {
            // The live list is returned, and since there is no setter, assertions are added to a
            // response through it.
            get { return _assertions; }
        }
    }
}

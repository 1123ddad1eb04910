/*
 * Represents a SAML 1.1 protocol request: the SignableSaml1Object base supplies the RequestID,
 * versions and IssueInstant, while this class collects the signature and the query children.
 * Parsing walks the element's children once, putting each into either the signature slot or the
 * ordered query list. GetXml rebuilds the element as the common attributes, then any signature,
 * then the queries in list order. GetSignaturePrecedingNode tells the base signing code where a
 * new ds:Signature belongs.
 */
using System.Collections.Generic;
using System.Xml;
using Quatezo.Saml;

namespace Quatezo.Saml1
{
    /// <summary>
    /// The samlp:Request element of SAML 1.1: RequestID, MajorVersion, MinorVersion and IssueInstant, then
    /// RespondWith*, the ds:Signature, and one query, AssertionIDReference+ or AssertionArtifact+.
    /// </summary>
    public class Request : SignableSaml1Object
    {
        private readonly IList<SamlObject> _queries = new List<SamlObject>();

        /// <summary>
        /// A new request gets a generated RequestID, version 1.1 and the current UTC IssueInstant
        /// from the base, and has no queries until some are added through Queries.
        /// </summary>
        public Request()
            : base(null, "RequestID")
        {
        }

        public Request(XmlElement xmlElement)
            : base(xmlElement, "RequestID")
        {
            if (!IsValid(xmlElement))
            {
                throw new SamlException("The XML is not a SAML 1.1 request.");
            }

            // RespondWith children are not kept.
            foreach (XmlNode childNode in xmlElement.ChildNodes)
            {
                XmlElement childElement = childNode as XmlElement;
                if (childElement == null)
                {
                    continue;
                }
                // If several ds:Signature children exist, the last one read is the one kept.
                if (IsSignatureElement(childElement))
                {
                    _signatureElement = childElement;
                }
                else if (AuthenticationQuery.IsValid(childElement))
                {
                    // Each child is tested against the query types in this order and goes to the
                    // first type that accepts it; children that no test accepts are dropped.
                    _queries.Add(new AuthenticationQuery(childElement));
                }
                else if (AttributeQuery.IsValid(childElement))
                {
                    _queries.Add(new AttributeQuery(childElement));
                }
                else if (AuthorizationDecisionQuery.IsValid(childElement))
                {
                    _queries.Add(new AuthorizationDecisionQuery(childElement));
                }
                else if (AssertionIdReference.IsValid(childElement))
                {
                    _queries.Add(new AssertionIdReference(childElement));
                }
                else if (AssertionArtifact.IsValid(childElement))
                {
                    _queries.Add(new AssertionArtifact(childElement));
                }
            }
        }

        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.LocalName.Equals("Request") && xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:1.0:protocol");
        }

        public override XmlElement GetXml(XmlDocument xmlDocument)
        {
            XmlElement xmlElement = xmlDocument.CreateElement("samlp", "Request", "urn:oasis:names:tc:SAML:1.0:protocol");
            SetCommonAttributes(xmlElement);
            if (SignatureElement != null)
            {
                // ImportNode with deep set to true copies the stored signature into the target
                // document and leaves the original node where it is.
                xmlElement.AppendChild(xmlDocument.ImportNode(SignatureElement, true));
            }
            foreach (SamlObject query in _queries)
            {
                xmlElement.AppendChild(query.GetXml(xmlDocument));
            }
            return xmlElement;
        }

        /// <summary>
        /// The signature follows the RespondWith children of a SAML 1.1 request, or comes first if there are none.
        /// </summary>
        protected override XmlNode GetSignaturePrecedingNode(XmlElement xmlElement)
        {
            // The loop keeps overwriting this variable, so with two RespondWith children, for
            // example, the second one is returned.
            XmlNode precedingNode = null;
            foreach (XmlNode childNode in xmlElement.ChildNodes)
            {
                if (childNode is XmlElement && childNode.LocalName == "RespondWith" && childNode.NamespaceURI == "urn:oasis:names:tc:SAML:1.0:protocol")
                {
                    precedingNode = childNode;
                }
            }
            return precedingNode;
        }

        /// <summary>
        /// The queries of the request: AuthenticationQuery, AttributeQuery, AuthorizationDecisionQuery,
        /// AssertionIdReference or AssertionArtifact objects.
        /// </summary>
        public IList<SamlObject> Queries
        {
            // The live list is returned, so callers add or remove queries on it directly and
            // GetXml sees the change.
            get { return _queries; }
        }
    }
}

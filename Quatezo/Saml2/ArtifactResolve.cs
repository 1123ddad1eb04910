/*
 * Represents a SAML 2.0 ArtifactResolve request. It is built either from an HTTP request body
 * holding a SOAP envelope, via Create, or directly from an element, and it is written back out
 * with GetXml. The shared request attributes and the Issuer, Signature and Extensions children
 * come from RequestAbstractType, and this class adds only the Artifact child. For signing,
 * CreateSignedXml renders the request into the inherited _document on first use and reuses that
 * document afterwards.
 */
using System;
using System.IO;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Web;
using System.Xml;
using Quatezo.Diagnostics;
using Quatezo.Saml;

namespace Quatezo.Saml2
{
    public class ArtifactResolve : RequestAbstractType
    {
        /// <summary>
        /// Set from the last child element that Artifact.IsValid accepts. It stays null when there
        /// is none, and then GetXml writes no artifact child.
        /// </summary>
        private Artifact _artifact;

        public ArtifactResolve()
        {
        }

        protected override SignedXml CreateSignedXml()
        {
            // The document is rendered only when none is stored yet; later calls reuse whatever
            // document the inherited field holds.
            if (_document == null)
            {
                XmlElement element = GetXml();
                _document = element.OwnerDocument;
            }
            return new SignedXmlWithAgnosticId(_document);
        }

        #region Static Methods

        public static ArtifactResolve Create(HttpRequest httpRequest)
        {
            XmlElement element;

            // Any failure while reading, parsing or unwrapping the SOAP body is rethrown as a
            // SamlException with FailedToReceiveRequest. The constructor call after the try runs
            // outside it, so a body that is not an ArtifactResolve surfaces as
            // XmlIsNotAnArtifactResolve instead.
            try
            {
                //load stream in dom
                using (StreamReader reader = new StreamReader(httpRequest.InputStream))
                {
                    string request = reader.ReadToEnd();

                    //update trace if needed
                    if (XTrace.HasListeners())
                        Tools.SamlTrace("SOAP request received: " + request);

                    XmlDocument doc = new XmlDocument();
                    // With no resolver the parser fetches no external DTDs or entities. Preserved
                    // whitespace keeps the text identical to what was received, and any later
                    // signature check over it relies on that.
                    doc.XmlResolver = null;
                    doc.PreserveWhitespace = true;
                    doc.LoadXml(request);

                    XmlElement messageElement = SoapHelper.GetMessageFromSoapXmlElement(doc.DocumentElement);

                    //update trace if needed
                    if (XTrace.HasListeners())
                        Tools.SamlTrace("Converted SAML message: {0}", messageElement.OuterXml);

                    element = messageElement;
                }
            }
            catch (Exception exception)
            {
                throw new SamlException(exception, SamlExceptionStatus.FailedToReceiveRequest);
            }

            return new ArtifactResolve(element);
        }

        #endregion

        /// <summary>
        /// Creates a new instance of ArtifactResolve.
        /// </summary>
        /// <param name="xmlElement"></param>
        public ArtifactResolve(XmlElement xmlElement)
            : base(xmlElement)
        {
            // The base constructor has already read the shared attributes and children before this
            // name check runs, so an element of another type is parsed first and then rejected.
            if (!IsValid(xmlElement))
                throw new SamlException(SamlExceptionStatus.XmlIsNotAnArtifactResolve);

            foreach (XmlNode childNode in xmlElement.ChildNodes)
            {
                if (childNode is XmlElement)
                {
                    XmlElement childElement = (XmlElement)childNode;
                    if (Artifact.IsValid(childElement))
                    {
                        _artifact = new Artifact(childElement);
                    }
                }
            }
        }

        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.LocalName.Equals("ArtifactResolve") &&
                xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:protocol");
        }

        public override XmlElement GetXml(XmlDocument xmlDocument)
        {
            XmlElement attributeQueryElement = xmlDocument.CreateElement("saml", "ArtifactResolve", "urn:oasis:names:tc:SAML:2.0:protocol");

            // Writes the shared attributes and the Issuer, Signature and Extensions children
            // first, so the artifact appended below always comes after them.
            base.UpdateXml(attributeQueryElement);

            if (_artifact != null)
                attributeQueryElement.AppendChild(_artifact.GetXml(xmlDocument));

            return attributeQueryElement;
        }

        public Artifact Artifact
        {
            get
            {
                return _artifact;
            }

            set
            {
                _artifact = value;
            }
        }

        public override string ToString()
        {
            return GetXml().OuterXml;
        }
    }
}

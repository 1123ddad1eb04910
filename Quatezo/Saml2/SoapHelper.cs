using System.Xml;
using Quatezo.Saml;

namespace Quatezo.Saml2
{
    /// <summary>
    /// Wraps SAML messages in a SOAP 1.1 envelope and takes them out again (SAML SOAP binding).
    /// </summary>
    internal static class SoapHelper
    {
        private const string SoapEnvelopeNamespace = "http://schemas.xmlsoap.org/soap/envelope/";

        /// <summary>
        /// The first element in the Body of the envelope; a SOAP Fault is thrown as a SamlException.
        /// </summary>
        public static XmlElement GetMessageFromSoapXmlElement(XmlElement envelope)
        {
            if (envelope.LocalName != "Envelope" || envelope.NamespaceURI != SoapEnvelopeNamespace)
            {
                throw new SamlException("The XML is not a SOAP envelope.");
            }

            foreach (XmlNode node in envelope.ChildNodes)
            {
                if (node is XmlElement && node.LocalName == "Body" && node.NamespaceURI == SoapEnvelopeNamespace)
                {
                    foreach (XmlNode childNode in node.ChildNodes)
                    {
                        if (childNode is XmlElement)
                        {
                            if (childNode.LocalName == "Fault" && childNode.NamespaceURI == SoapEnvelopeNamespace)
                            {
                                XmlNode faultString = childNode.SelectSingleNode("*[local-name(.) = 'faultstring']");
                                throw new SamlException("SOAP fault: " + (faultString != null ? faultString.InnerText : childNode.InnerText));
                            }
                            return (XmlElement)childNode;
                        }
                    }
                }
            }

            throw new SamlException("The SOAP envelope has no message in its Body.");
        }

        /// <summary>
        /// The message in a SOAP envelope, the document element of a new document.
        /// </summary>
        public static XmlElement GetXmlElementWithinSoapEnvelope(XmlElement xmlElement)
        {
            XmlDocument document = SamlUtility.CreateSafeXmlDocument();
            XmlElement envelope = GetXmlElementWithinSoapEnvelope(xmlElement, document);
            document.AppendChild(envelope);
            return envelope;
        }

        /// <summary>
        /// The message in a SOAP envelope made in the document, not yet appended to it.
        /// </summary>
        public static XmlElement GetXmlElementWithinSoapEnvelope(XmlElement xmlElement, XmlDocument document)
        {
            XmlElement envelope = document.CreateElement("SOAP-ENV", "Envelope", SoapEnvelopeNamespace);
            XmlElement body = document.CreateElement("SOAP-ENV", "Body", SoapEnvelopeNamespace);
            envelope.AppendChild(body);
            body.AppendChild(document.ImportNode(xmlElement, true));
            return envelope;
        }
    }
}

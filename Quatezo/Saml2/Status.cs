/*
 * Models the Status element of a protocol response: a status code, an optional message and an
 * optional detail. Reading looks only at direct children in the protocol namespace. For each
 * recognized kind the last one found wins, and a StatusDetail is kept as the raw element. GetXml
 * writes the code, message and detail in that order, leaving out any that are null. It
 * deep-imports the detail so it can go into another document.
 */
using System.Xml;
using Quatezo.Saml;

namespace Quatezo.Saml2
{
    /// <summary>
    /// The samlp:Status element: status code, message, and the StatusDetail as read.
    /// </summary>
    public class Status : SamlObject
    {
        private StatusCode _statusCode;
        private string _statusMessage;
        /// <summary>
        /// No property exposes this field; it is only carried through to GetXml.
        /// </summary>
        private XmlElement _statusDetail;

        /// <summary>
        /// This constructor builds a Status from a code string with no detail. A null message means
        /// no StatusMessage element is written.
        /// </summary>
        public Status(string code, string message)
            : base(null)
        {
            _statusCode = new StatusCode(code);
            _statusMessage = message;
        }

        public Status(XmlElement xmlElement)
            : base(xmlElement)
        {
            if (!IsValid(xmlElement))
            {
                throw new SamlException("The XML is not a Status.");
            }
            foreach (XmlNode childNode in xmlElement.ChildNodes)
            {
                XmlElement childElement = childNode as XmlElement;
                // Non-element nodes and elements from other namespaces are skipped before the name
                // tests, so a StatusMessage from another namespace is ignored.
                if (childElement == null || !childElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:protocol"))
                {
                    continue;
                }
                if (StatusCode.IsValid(childElement))
                {
                    _statusCode = new StatusCode(childElement);
                }
                else if (childElement.LocalName.Equals("StatusMessage"))
                {
                    // The message text is kept untrimmed, unlike the StatusCode value.
                    _statusMessage = childElement.InnerText;
                }
                else if (childElement.LocalName.Equals("StatusDetail"))
                {
                    _statusDetail = childElement;
                }
            }
        }

        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.LocalName.Equals("Status") && xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:protocol");
        }

        public override XmlElement GetXml(XmlDocument xmlDocument)
        {
            XmlElement xmlElement = xmlDocument.CreateElement("samlp", "Status", "urn:oasis:names:tc:SAML:2.0:protocol");
            if (_statusCode != null)
            {
                xmlElement.AppendChild(_statusCode.GetXml(xmlDocument));
            }
            if (_statusMessage != null)
            {
                XmlElement messageElement = xmlDocument.CreateElement("samlp", "StatusMessage", "urn:oasis:names:tc:SAML:2.0:protocol");
                messageElement.AppendChild(xmlDocument.CreateTextNode(_statusMessage));
                xmlElement.AppendChild(messageElement);
            }
            if (_statusDetail != null)
            {
                xmlElement.AppendChild(xmlDocument.ImportNode(_statusDetail, true));
            }
            return xmlElement;
        }

        public StatusCode StatusCode
        {
            get { return _statusCode; }
            set { _statusCode = value; }
        }

        public string StatusMessage
        {
            get { return _statusMessage; }
            set { _statusMessage = value; }
        }
    }
}

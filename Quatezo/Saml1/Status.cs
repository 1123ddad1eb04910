using System.Xml;
using Quatezo.Saml;

namespace Quatezo.Saml1
{
    /// <summary>
    /// The samlp:Status element; its StatusCode Value is a QName in the samlp namespace, such as samlp:Success.
    /// </summary>
    public class Status : SamlObject
    {
        private string _code;
        private string _codeNamespace;

        /// <summary>
        /// A status with a top-level code of the samlp namespace: "Success", "Requester", "Responder" or
        /// "VersionMismatch".
        /// </summary>
        public Status(string code)
            : base(null)
        {
            _code = code;
            _codeNamespace = "urn:oasis:names:tc:SAML:1.0:protocol";
        }

        public Status(XmlElement xmlElement)
            : base(xmlElement)
        {
            if (!IsValid(xmlElement))
            {
                throw new SamlException("The XML is not a SAML 1.1 Status.");
            }
            foreach (XmlNode childNode in xmlElement.ChildNodes)
            {
                if (childNode is XmlElement && childNode.LocalName == "StatusCode" && childNode.NamespaceURI == "urn:oasis:names:tc:SAML:1.0:protocol")
                {
                    // The prefix of the QName is resolved against the namespaces in scope at the StatusCode.
                    string value = ((XmlElement)childNode).GetAttribute("Value").Trim();
                    int colon = value.IndexOf(':');
                    _code = value.Substring(colon + 1);
                    _codeNamespace = childNode.GetNamespaceOfPrefix(colon < 0 ? string.Empty : value.Substring(0, colon));
                    break;
                }
            }
        }

        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.LocalName.Equals("Status") && xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:1.0:protocol");
        }

        public bool IsSuccess()
        {
            return _code == "Success" && _codeNamespace == "urn:oasis:names:tc:SAML:1.0:protocol";
        }

        public override XmlElement GetXml(XmlDocument xmlDocument)
        {
            XmlElement xmlElement = xmlDocument.CreateElement("samlp", "Status", "urn:oasis:names:tc:SAML:1.0:protocol");
            XmlElement codeElement = xmlDocument.CreateElement("samlp", "StatusCode", "urn:oasis:names:tc:SAML:1.0:protocol");
            codeElement.SetAttribute("Value", "samlp:" + _code);
            xmlElement.AppendChild(codeElement);
            return xmlElement;
        }
    }
}

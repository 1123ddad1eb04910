/*
 * Keeps a protocol message element exactly as read, so it can be signed or its signature checked.
 * The constructor stores the element and records any direct child that is a signature element; if
 * there are several, the last one is kept. Id reads and writes the ID attribute on that same
 * stored element, and GetXml deep-copies it into the target document.
 */
using System.Security.Cryptography.Xml;
using System.Xml;
using Quatezo.Saml;

namespace Quatezo.Saml2
{
    /// <summary>
    /// Any SAML 2.0 protocol message (samlp: root) as read, to sign or verify it.
    /// </summary>
    public class ProtocolMessage : SignableSaml2Object
    {
        private readonly XmlElement _element;

        public ProtocolMessage(XmlElement xmlElement)
            : base(xmlElement)
        {
            _element = xmlElement;
            foreach (XmlNode childNode in xmlElement.ChildNodes)
            {
                if (childNode is XmlElement && IsSignatureElement((XmlElement)childNode))
                {
                    _signatureElement = (XmlElement)childNode;
                }
            }
        }

        public override string Id
        {
            get { return _element.GetAttribute("ID"); }
            set { _element.SetAttribute("ID", value); }
        }

        protected override SignedXml CreateSignedXml()
        {
            return new SignedXmlWithAgnosticId(_document);
        }

        public override XmlElement GetXml(XmlDocument xmlDocument)
        {
            return (XmlElement)xmlDocument.ImportNode(_element, true);
        }
    }
}

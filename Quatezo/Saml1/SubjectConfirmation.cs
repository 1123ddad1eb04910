/*
 * Holds the confirmation methods of a SAML 1.1 subject confirmation as an ordered list of strings.
 * The list starts with one method given in code or is collected from the ConfirmationMethod
 * children of an element. GetXml writes each method back as its own ConfirmationMethod child in
 * list order.
 */
using System.Collections.Generic;
using System.Xml;
using Quatezo.Saml;

namespace Quatezo.Saml1
{
    /// <summary>
    /// The saml:SubjectConfirmation element: one or more ConfirmationMethod URIs.
    /// </summary>
    public class SubjectConfirmation : SamlObject
    {
        private readonly IList<string> _confirmationMethods = new List<string>();

        public SubjectConfirmation(string confirmationMethod)
            : base(null)
        {
            // A confirmation built in code has exactly this one method, and since the list has no
            // public accessor, it cannot grow afterwards.
            _confirmationMethods.Add(confirmationMethod);
        }

        public SubjectConfirmation(XmlElement xmlElement)
            : base(xmlElement)
        {
            if (!IsValid(xmlElement))
            {
                throw new SamlException("The XML is not a SAML 1.1 SubjectConfirmation.");
            }
            foreach (XmlNode childNode in xmlElement.ChildNodes)
            {
                // Children other than ConfirmationMethod elements in the assertion namespace are
                // not read, so they are absent from GetXml output; each method's text is trimmed.
                if (childNode is XmlElement && childNode.LocalName == "ConfirmationMethod" && childNode.NamespaceURI == "urn:oasis:names:tc:SAML:1.0:assertion")
                {
                    _confirmationMethods.Add(childNode.InnerText.Trim());
                }
            }
        }

        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.LocalName.Equals("SubjectConfirmation") && xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:1.0:assertion");
        }

        public override XmlElement GetXml(XmlDocument xmlDocument)
        {
            XmlElement xmlElement = xmlDocument.CreateElement("saml", "SubjectConfirmation", "urn:oasis:names:tc:SAML:1.0:assertion");
            foreach (string confirmationMethod in _confirmationMethods)
            {
                XmlElement methodElement = xmlDocument.CreateElement("saml", "ConfirmationMethod", "urn:oasis:names:tc:SAML:1.0:assertion");
                methodElement.AppendChild(xmlDocument.CreateTextNode(confirmationMethod));
                xmlElement.AppendChild(methodElement);
            }
            return xmlElement;
        }
    }
}

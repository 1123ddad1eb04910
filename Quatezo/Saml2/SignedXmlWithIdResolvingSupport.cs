/*
 * Extends SignedXml so that a signature reference by ID resolves to a SAML assertion element.
 * GetIdElement searches the whole document for an element named Assertion, in the assertion
 * namespace, whose ID attribute equals the id. It returns the first match, or null if there is
 * none.
 */
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using Quatezo.Saml;

namespace Quatezo.Saml2
{
    internal class SignedXmlWithIdResolvingSupport : SignedXml
    {
        public SignedXmlWithIdResolvingSupport()
        {
        }

        public SignedXmlWithIdResolvingSupport(XmlDocument document)
            : base(document)
        {
        }

        public SignedXmlWithIdResolvingSupport(XmlElement elem)
            : base(elem)
        {
        }

        public override XmlElement GetIdElement(XmlDocument document, string id)
        {
            if (document == null)
            {
                return null;
            }

            // A single quote in the id would end the quoted XPath literal, so such an id resolves
            // to nothing.
            if (id != null && id.IndexOf('\'') >= 0)
            {
                return null;
            }

            StringBuilder xpath = new StringBuilder();
            xpath.AppendFormat("//*[local-name(.) = '{0}' and namespace-uri(.) = '{1}' and @{2}='{3}']", "Assertion", "urn:oasis:names:tc:SAML:2.0:assertion", "ID",
                id);
            string xPath = xpath.ToString();

            XmlElement idElem = (XmlElement)document.SelectSingleNode(xPath);

            if (idElem == null)
            {
                // A missing match is only traced; the caller still receives null.
                Tools.SamlTrace("Assertion ID '{0}' is not present", id);
            }

            return idElem;
        }
    }
}

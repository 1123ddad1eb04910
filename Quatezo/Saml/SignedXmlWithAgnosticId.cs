using System.Security.Cryptography.Xml;
using System.Xml;

namespace Quatezo.Saml
{
    /// <summary>
    /// SignedXml whose references find an element of any name by its ID, Id, id, AssertionID, RequestID or
    /// ResponseID attribute (SAML 2.0 and SAML 1.1).
    /// </summary>
    public class SignedXmlWithAgnosticId : SignedXml
    {
        private static readonly string[] IdAttributeNames = { "AssertionID", "RequestID", "ResponseID" };

        public SignedXmlWithAgnosticId(XmlDocument document)
            : base(document)
        {
        }

        public override XmlElement GetIdElement(XmlDocument document, string idValue)
        {
            // A quote would end the XPath literal below.
            if (document == null || idValue == null || idValue.IndexOf('\'') >= 0)
            {
                return null;
            }

            XmlElement element = base.GetIdElement(document, idValue);
            foreach (string name in IdAttributeNames)
            {
                if (element != null)
                {
                    break;
                }
                element = (XmlElement)document.SelectSingleNode(string.Format("//*[@{0}='{1}']", name, idValue));
            }
            return element;
        }
    }
}

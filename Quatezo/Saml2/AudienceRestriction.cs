/*
 * Reads a saml:AudienceRestriction condition into a list of audience strings. It writes them back
 * as a new element with one saml:Audience child per string, in list order.
 */
using System.Collections.Generic;
using System.Xml;

namespace Quatezo.Saml2
{
    /// <summary>
    /// The saml:AudienceRestriction condition: the audiences the assertion is meant for.
    /// </summary>
    public class AudienceRestriction : Condition
    {
        private readonly IList<string> audiences = new List<string>();

        public AudienceRestriction(XmlElement xmlElement)
            : base(xmlElement)
        {
            if (!IsValid(xmlElement))
            {
                throw new Saml.SamlException("The XML is not an AudienceRestriction.");
            }
            foreach (XmlNode xmlNode in xmlElement.ChildNodes)
            {
                // Children match on local name only, so an Audience element in any namespace is
                // taken. Its text is trimmed before it is stored.
                if (xmlNode is XmlElement && xmlNode.LocalName.Equals("Audience"))
                {
                    audiences.Add(xmlNode.InnerText.Trim());
                }
            }
        }

        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.LocalName.Equals("AudienceRestriction") && xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:assertion");
        }

        public override XmlElement GetXml(XmlDocument xmlDocument)
        {
            XmlElement xmlElement = xmlDocument.CreateElement("saml", "AudienceRestriction", "urn:oasis:names:tc:SAML:2.0:assertion");
            foreach (string audience in audiences)
            {
                XmlElement audienceElement = xmlDocument.CreateElement("saml", "Audience", "urn:oasis:names:tc:SAML:2.0:assertion");
                audienceElement.AppendChild(xmlDocument.CreateTextNode(audience));
                xmlElement.AppendChild(audienceElement);
            }
            return xmlElement;
        }

        /// <summary>
        /// Returns the held list itself, so changes a caller makes to it show up in the next
        /// GetXml.
        /// </summary>
        public IList<string> Audiences
        {
            get { return audiences; }
        }
    }
}

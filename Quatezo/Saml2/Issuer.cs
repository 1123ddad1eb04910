using System.Xml;
using Quatezo.Saml;

namespace Quatezo.Saml2
{
    /// <summary>
    /// This class models the Issuer type defined by the SAML V2.0 Assertion Schema.
    /// </summary>
    public class Issuer : NameIdType
    {
        /// <summary>
        /// Gets the text of the Issuer child element of the given element.
        /// </summary>
        /// <param name="xmlElement">The assertion or Request or whatever to get the
        /// Issuer from.</param>
        /// <returns>The string value of the Issuer element</returns>
        public static string GetIssuer(XmlElement xmlElement)
        {
            // Matches on namespace URI and local name rather than prefix, so any prefix bound to
            // the assertion namespace works. It only looks at direct children of the given
            // element.
            const string xpath = "*[local-name(.) = 'Issuer' and namespace-uri(.) = 'urn:oasis:names:tc:SAML:2.0:assertion']/text()";
            string result = null;
            // Only the first matching text node is taken; text split by comments or other nodes
            // returns just the first piece.
            XmlNode node = xmlElement.SelectSingleNode(xpath);

            // Returns null when the element has no Issuer child or the Issuer has no text.
            if (node != null)
            {
                if (node is XmlText)
                {
                    result = node.Value;
                }
                else if (node is XmlCDataSection)
                {
                    result = node.Value;
                }
            }

            return result;
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public Issuer()
        {
        }

        /// <summary>
        /// Cosntrutor
        /// </summary>
        /// <param name="nameId"></param>
        public Issuer(string nameId)
            : base(nameId, null, null, null, null)
        {
        }

        /// <summary>
        /// Constructor that takes an XmlElement.
        /// </summary>
        /// <param name="xmlElement"></param>
        public Issuer(XmlElement xmlElement)
            : base(xmlElement)
        {
            // The base constructor has already read the text and attributes by this point; a wrong
            // element then throws instead of returning a half-filled object.
            if (!Issuer.IsValid(xmlElement))
            {
                throw new SamlException("The XML is not an Issuer.");
            }
        }

        /// <summary>
        /// Creates an instance of Issuer.
        /// </summary>
        /// <param name="nameId">The name identifier.</param>
        /// <param name="nameQualifier">The name qualifier.</param>
        /// <param name="spNameQualifier">The service provider name qualifier.</param>
        /// <param name="format">The name identifier format.</param>
        /// <param name="spProvidedId">The service provider provided identifier.</param>
        public Issuer(string nameId, string nameQualifier,
            string spNameQualifier, string format, string spProvidedId)
            : base(nameId, nameQualifier, spNameQualifier, format, spProvidedId)
        {
        }

        /// <summary>
        /// An instance of a Issuer is valid iff it has a localname of "Issuer"
        /// and the namespace of "urn:oasis:names:tc:SAML:2.0:assertion".
        /// </summary>
        /// <param name="xmlElement">The XmlElement to check for validity.</param>
        /// <returns>true if the element is valid, otherwise false.</returns>
        public static bool IsValid(XmlElement xmlElement)
        {
            // Both checks are ordinal and case-sensitive; the prefix is ignored.
            return xmlElement.LocalName.Equals("Issuer")
                && xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:assertion");
        }

        /// <summary>
        /// Creates an XmlElement instance representing the Issuer instance.
        /// </summary>
        /// <param name="xmlDocument">The owner document.</param>
        /// <returns>The XmlElement with the namespace urn:oasis:names:tc:SAML:2.0:assertion and 
        /// localname of Issuer that represents the Issuer instance.</returns>
        public override XmlElement GetXml(XmlDocument xmlDocument)
        {
            // Instantiate the XmlElement with the appropriate namespace and localname
            XmlElement xmlElement = xmlDocument.CreateElement("saml", "Issuer", "urn:oasis:names:tc:SAML:2.0:assertion");
            // The element is created but not attached; the caller has to append it to the
            // document.
            this.UpdateXml(xmlElement);
            return xmlElement;
        }
    }
}

using System.Xml;
using Quatezo.Saml;

namespace Quatezo.Saml2
{
    /// <summary>
    /// SignedXml for responses: finds the response and its assertions by their IDs.
    /// </summary>
    internal class AuthnResponseSignedXml : SignedXmlWithAgnosticId
    {
        public AuthnResponseSignedXml(XmlDocument document)
            : base(document)
        {
        }
    }
}

using System.Xml;

namespace Quatezo.Saml2
{
    /// <summary>
    /// Any SAML 2.0 metadata document (md: root, ID attribute) as read, to sign or verify it; the signature goes
    /// first in it.
    /// </summary>
    public class MetadataMessage : ProtocolMessage
    {
        public MetadataMessage(XmlElement xmlElement)
            : base(xmlElement)
        {
        }
    }
}

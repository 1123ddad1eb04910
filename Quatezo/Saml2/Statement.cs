using System.Xml;
using Quatezo.Saml;

namespace Quatezo.Saml2
{
    /// <summary>
    /// Base of the statements of an assertion.
    /// </summary>
    public abstract class Statement : SamlObject
    {
        protected Statement(XmlElement xmlElement)
            : base(xmlElement)
        {
        }
    }
}

using System.Xml;
using Quatezo.Saml;

namespace Quatezo.Saml1
{
    /// <summary>
    /// Base of the statements an assertion carries.
    /// </summary>
    public abstract class Statement : SamlObject
    {
        protected Statement(XmlElement xmlElement)
            : base(xmlElement)
        {
        }
    }
}

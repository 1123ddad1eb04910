using System.Xml;

namespace Quatezo.Saml2
{
    /// <summary>
    /// Base of the conditions held by <see cref="Conditions"/>.
    /// </summary>
    public abstract class Condition : Saml.SamlObject
    {
        protected Condition(XmlElement xmlElement)
            : base(xmlElement)
        {
        }
    }
}

/*
 * Supplies the SAML 2.0 default inclusive prefix list, in which #default names the default
 * namespace, to signable objects.
 */
using System.Xml;
using Quatezo.Saml;

namespace Quatezo.Saml2
{
    public abstract class SignableSaml2Object : SignableSamlObject
    {
        protected SignableSaml2Object(XmlElement element)
            : base(element)
        {
        }

        protected override string DefaultInclusiveNamespacesPrefixList
        {
            get
            {
                return "#default saml ds xs xsi";
            }
        }
    }
}

/*
 * Lists SAML profiles; members have no explicit values, so they number from zero in order,
 * SsoBrowser 0 through Xacml 11.
 */
namespace Quatezo.Saml
{
    /// <summary>
    /// SAML profiles.
    /// </summary>
    public enum SamlProfileType
    {
        SsoBrowser,
        SsoEcp,
        SsoLogout,
        NameIdManagement,
        Artifact,
        Query,
        NameIdMapping,
        BasicAttribute,
        X500,
        Uuid,
        Dce,
        Xacml
    }
}

/*
 * Holds the twelve SAML 2.0 profile identifiers as string constants and converts between them and
 * SamlProfileType. ProfileToUri and UriToProfile list the same twelve pairs, so a value converted
 * one way and back comes out unchanged. Unlike the binding conversion, both failure paths throw a
 * SamlException with only a fixed message, so the rejected value is not passed into the exception.
 */
using Quatezo.Saml;

namespace Quatezo.Saml2
{
    public static class SamlProfileUri
    {
        /// <summary>
        /// These are const because UriToProfile uses them as constant patterns; a new profile needs
        /// a constant here and an arm in both switches, or one direction will throw for it.
        /// </summary>
        public const string Artifact = "urn:oasis:names:tc:SAML:2.0:profiles:artifact";
        public const string BasicAttribute = "urn:oasis:names:tc:SAML:2.0:profiles:attribute:basic";
        public const string Dce = "urn:oasis:names:tc:SAML:2.0:profiles:attribute:DCE";
        public const string NameIdManagement = "urn:oasis:names:tc:SAML:2.0:profiles:SSO:nameid-mgmt";
        public const string NameIdMapping = "urn:oasis:names:tc:SAML:2.0:profiles:nameidmapping";
        public const string Query = "urn:oasis:names:tc:SAML:2.0:profiles:query";
        public const string SsoBrowser = "urn:oasis:names:tc:SAML:2.0:profiles:SSO:browser";
        public const string SsoEcp = "urn:oasis:names:tc:SAML:2.0:profiles:SSO:ecp";
        public const string SsoLogout = "urn:oasis:names:tc:SAML:2.0:profiles:SSO:logout";
        public const string Uuid = "urn:oasis:names:tc:SAML:2.0:profiles:attribute:UUID";
        public const string X500 = "urn:oasis:names:tc:SAML:2.0:profiles:attribute:X500";
        public const string Xacml = "urn:oasis:names:tc:SAML:2.0:profiles:attribute:XACML";

        public static string ProfileToUri(SamlProfileType profile)
        {
            // Each of the twelve enum members has its own arm; any other value, for example
            // (SamlProfileType)99, reaches the discard arm and throws.
            return profile switch
            {
                SamlProfileType.SsoBrowser => SamlProfileUri.SsoBrowser,
                SamlProfileType.SsoEcp => SamlProfileUri.SsoEcp,
                SamlProfileType.SsoLogout => SamlProfileUri.SsoLogout,
                SamlProfileType.NameIdManagement => SamlProfileUri.NameIdManagement,
                SamlProfileType.Artifact => SamlProfileUri.Artifact,
                SamlProfileType.Query => SamlProfileUri.Query,
                SamlProfileType.NameIdMapping => SamlProfileUri.NameIdMapping,
                SamlProfileType.BasicAttribute => SamlProfileUri.BasicAttribute,
                SamlProfileType.X500 => SamlProfileUri.X500,
                SamlProfileType.Uuid => SamlProfileUri.Uuid,
                SamlProfileType.Dce => SamlProfileUri.Dce,
                SamlProfileType.Xacml => SamlProfileUri.Xacml,
                _ => throw new SamlException("The profile is invalid"),
            };
        }

        public static SamlProfileType UriToProfile(string profileUri)
        {
            // The string is compared exactly and case-sensitively, so the Dce constant, which ends
            // in "DCE", does not match the same URI ending in "dce"; null and strings with leading
            // or trailing spaces also reach the throwing arm.
            return profileUri switch
            {
                SamlProfileUri.SsoBrowser => SamlProfileType.SsoBrowser,
                SamlProfileUri.SsoEcp => SamlProfileType.SsoEcp,
                SamlProfileUri.SsoLogout => SamlProfileType.SsoLogout,
                SamlProfileUri.NameIdManagement => SamlProfileType.NameIdManagement,
                SamlProfileUri.Artifact => SamlProfileType.Artifact,
                SamlProfileUri.Query => SamlProfileType.Query,
                SamlProfileUri.NameIdMapping => SamlProfileType.NameIdMapping,
                SamlProfileUri.BasicAttribute => SamlProfileType.BasicAttribute,
                SamlProfileUri.X500 => SamlProfileType.X500,
                SamlProfileUri.Uuid => SamlProfileType.Uuid,
                SamlProfileUri.Dce => SamlProfileType.Dce,
                SamlProfileUri.Xacml => SamlProfileType.Xacml,
                _ => throw new SamlException("The profile URI is invalid"),
            };
        }
    }
}

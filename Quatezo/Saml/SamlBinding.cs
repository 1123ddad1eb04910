namespace Quatezo.Saml
{
    /// <summary>
    /// SAML protocol bindings.
    /// </summary>
    public enum SamlBinding
    {
        Soap,
        Paos,
        HttpRedirect,
        HttpPost,
        HttpArtifact,
        Uri
    }
}

namespace Quatezo.Saml
{
    /// <summary>
    /// Generates the IDs of new SAML objects.
    /// </summary>
    public interface ISamlIdentifierGenerator
    {
        string Generate();

        string Generate(int size);
    }
}

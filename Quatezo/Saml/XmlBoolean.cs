namespace Quatezo.Saml
{
    /// <summary>
    /// <see cref="SamlUtility"/>'s xs:boolean conversion under the name the metadata classes use.
    /// </summary>
    internal static class XmlBoolean
    {
        public static bool ToBoolean(string value) { return SamlUtility.ConvertFromString(value); }
    }
}

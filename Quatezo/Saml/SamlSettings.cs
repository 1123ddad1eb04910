namespace Quatezo.Saml
{
    /// <summary>
    /// Settings shared by all SAML objects.
    /// </summary>
    public static class SamlSettings
    {
        private static ISamlIdentifierGenerator _identifierGenerator = new RandomIdentifierGenerator();

        /// <summary>
        /// Generator of the IDs of new assertions, requests and responses.
        /// </summary>
        public static ISamlIdentifierGenerator IdentifierGenerator
        {
            get { return _identifierGenerator; }
            set { _identifierGenerator = value; }
        }

        /// <summary>
        /// Whether times are written with milliseconds.
        /// </summary>
        public static bool MillisecondPrecision { get; set; }
    }
}

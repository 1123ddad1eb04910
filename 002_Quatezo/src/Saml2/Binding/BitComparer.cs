namespace Quatezo.Saml2.Binding
{
    /// <summary>
    /// Compares byte arrays.
    /// </summary>
    internal static class BitComparer
    {
        /// <summary>
        /// Whether the two arrays hold the same bytes.
        /// </summary>
        public static bool Compare(byte[] first, byte[] second)
        {
            if (first.Length != second.Length)
            {
                return false;
            }
            for (int i = 0; i < first.Length; i++)
            {
                if (first[i] != second[i])
                {
                    return false;
                }
            }
            return true;
        }
    }
}

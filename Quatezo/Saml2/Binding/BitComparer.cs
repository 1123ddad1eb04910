using System.Linq;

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
            return first.SequenceEqual(second);
        }
    }
}

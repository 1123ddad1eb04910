/*
 * Converts bytes to lowercase hexadecimal, two digits per byte in order: { 0x0A, 0xFF } gives
 * "0aff".
 */
using System.Text;

namespace Quatezo.Saml
{
    /// <summary>
    /// Hexadecimal text of bytes.
    /// </summary>
    internal static class Hex
    {
        public static string ToString(byte[] bytes)
        {
            StringBuilder result = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
            {
                result.Append(b.ToString("x2"));
            }
            return result.ToString();
        }
    }
}

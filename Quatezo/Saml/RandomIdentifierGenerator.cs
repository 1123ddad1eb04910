using System;
using System.Security.Cryptography;

namespace Quatezo.Saml
{
    /// <summary>
    /// Identifier generator using a cryptographic random number generator.
    /// </summary>
    public class RandomIdentifierGenerator : ISamlIdentifierGenerator
    {
        /// <summary>
        /// Random number generator.
        /// </summary>
        static readonly RandomNumberGenerator RandomGenerator = RandomNumberGenerator.Create();

        /// <summary>
        /// Generates an identifier.
        /// </summary>
        /// <returns>Identifier.</returns>
        public string Generate()
        {
            return Generate(16);
        }

        /// <summary>
        /// Generates an identifier.
        /// </summary>
        /// <param name="size">The size of the identifier (in bytes).</param>
        /// <returns>Identifier.</returns>
        public string Generate(int size)
        {
            byte[] bytes = new byte[size];
            RandomGenerator.GetBytes(bytes);
            return "_" + Hex.ToString(bytes);
        }
    }
}

using System;
using System.Security.Cryptography;

namespace Quatezo.Saml
{
    /// <summary>
    /// Identifier generator signing the output of a cryptographic random number generator.
    /// </summary>
    public class SecureIdentifierGenerator : ISamlIdentifierGenerator
    {
        /// <summary>
        /// RSA algorithm used to sign the random bytes.
        /// </summary>
        private readonly RSAPKCS1SignatureFormatter _rsaCryptoServiceProvider;

        /// <summary>
        /// Hash of the random bytes, which is what gets signed.
        /// </summary>
        private readonly HashAlgorithm _hashAlgorithm;

        /// <summary>
        /// Random number generator.
        /// </summary>
        static readonly RandomNumberGenerator RandomGenerator = RandomNumberGenerator.Create();

        /// <summary>
        /// Instantiates a new instance.
        /// </summary>
        /// <param name="algorithm">Hash algorithm.</param>
        public SecureIdentifierGenerator(string algorithm)
        {
            _rsaCryptoServiceProvider = new RSAPKCS1SignatureFormatter(new RSACryptoServiceProvider());
            _rsaCryptoServiceProvider.SetHashAlgorithm(algorithm);
            _hashAlgorithm = HashAlgorithm.Create(algorithm);
        }

        /// <summary>
        /// Instantiates a new instance.
        /// </summary>
        /// <remarks>
        /// SHA-1.
        /// </remarks>
        public SecureIdentifierGenerator()
            : this("SHA1")
        {
        }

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

            bytes = _rsaCryptoServiceProvider.CreateSignature(_hashAlgorithm.ComputeHash(bytes));
            return "_" + Hex.ToString(bytes);
        }
    }
}

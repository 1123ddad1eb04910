using System;
using System.Security.Cryptography;
using System.Text;

namespace Quatezo.Saml.Binding
{
    /// <summary>
    /// A SAML artifact: a type code and the rest, written in base 64 (the SAMLart value).
    /// </summary>
    public abstract class SamlArtifact
    {
        private byte[] _typeCode;

        protected SamlArtifact(byte[] typeCode)
        {
            _typeCode = typeCode;
        }

        public byte[] TypeCode
        {
            get { return _typeCode; }
            set { _typeCode = value; }
        }

        /// <summary>
        /// The bytes after the type code.
        /// </summary>
        public abstract byte[] RemainingArtifact { get; }

        /// <summary>
        /// The 20-byte source ID of an issuer: the SHA-1 hash of its name.
        /// </summary>
        public static byte[] GetSourceId(string issuer)
        {
            using (SHA1 sha1 = SHA1.Create())
            {
                return sha1.ComputeHash(Encoding.UTF8.GetBytes(issuer));
            }
        }

        /// <summary>
        /// A new random 20-byte handle.
        /// </summary>
        public static byte[] GetHandle()
        {
            byte[] handle = new byte[20];
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                random.GetBytes(handle);
            }
            return handle;
        }

        public override string ToString()
        {
            byte[] remaining = RemainingArtifact;
            byte[] artifact = new byte[_typeCode.Length + remaining.Length];
            Array.Copy(_typeCode, 0, artifact, 0, _typeCode.Length);
            Array.Copy(remaining, 0, artifact, _typeCode.Length, remaining.Length);
            return Convert.ToBase64String(artifact);
        }
    }
}

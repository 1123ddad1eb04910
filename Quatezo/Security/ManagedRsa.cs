/*
 * Checks a PKCS #1 v1.5 RSA signature in managed code. VerifyData hashes the data and encodes the
 * DigestInfo it expects. It then raises the signature to the public exponent modulo the modulus
 * with BigInteger and compares the result byte by byte with the block 00 01 FF…FF 00 DigestInfo.
 * ToInteger and ToBytes convert between big-endian arrays and BigInteger, and the DSA check shares
 * ToInteger.
 */
namespace Quatezo.Security
{
	using System;
	using System.Numerics;
	using System.Security.Cryptography;
	using Quatezo.Security.Cryptography.Pkcs;

	/// <summary>
	/// Managed RSA signature check (PKCS #1 v1.5) with a public key.
	/// </summary>
	internal class ManagedRsa
	{
		private RSAParameters key;

		public void ImportParameters(RSAParameters parameters)
		{
			key = parameters;
		}

		/// <summary>
		/// True when the signature is the key's PKCS #1 v1.5 signature of the hash of the data.
		/// </summary>
		public bool VerifyData(byte[] data, HashAlgorithm hash, byte[] signature)
		{
			byte[] digest = hash.ComputeHash(data);
			AsnOctetString digestValue = new AsnOctetString(digest, false);
			// The AlgorithmIdentifier parameters are 05 00, the DER encoding of NULL.
			PkcsAlgorithmIdentifier digestAlgorithm = new PkcsAlgorithmIdentifier(PkcsAlgorithmIdentifier.GetDigestOid(DigestOf(hash)), new byte[] { 5, 0 });
			System.IO.MemoryStream digestInfo = new System.IO.MemoryStream();
			new AsnEncodingContext(digestInfo).EncodeValues(digestAlgorithm, digestValue);
			byte[] expected = digestInfo.ToArray();

			// The modulus size in bytes without leading zero bytes, e.g. a 257-byte array starting
			// with 00 gives 256; the decrypted block is padded to this length.
			int length = key.Modulus.Length;
			while (length > 0 && key.Modulus[key.Modulus.Length - length] == 0)
			{
				length--;
			}
			// 11 bytes is the least room for 00 01, eight FF bytes and the 00 separator. A
			// signature longer than the modulus cannot be valid.
			if (signature.Length > length || expected.Length + 11 > length)
			{
				return false;
			}
			BigInteger modulus = ToInteger(key.Modulus);
			BigInteger value = ToInteger(signature);
			if (value >= modulus)
			{
				return false;
			}
			// ToBytes left-pads to length, so the block's leading 00 lands at index 0.
			byte[] message = ToBytes(BigInteger.ModPow(value, ToInteger(key.Exponent), modulus), length);

			// 00 01 FF ... FF 00 DigestInfo
			if (message[0] != 0 || message[1] != 1 || message[length - expected.Length - 1] != 0)
			{
				return false;
			}
			// Every byte between the 01 and the 00 separator must be FF.
			for (int i = 2; i < length - expected.Length - 1; i++)
			{
				if (message[i] != 0xFF)
				{
					return false;
				}
			}
			for (int i = 0; i < expected.Length; i++)
			{
				if (message[length - expected.Length + i] != expected[i])
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Picks the digest type from the hash object's base class; any other algorithm throws.
		/// </summary>
		internal static Quatezo.Security.Certificates.HashAlgorithmType DigestOf(HashAlgorithm hash)
		{
			if (hash is MD5)
			{
				return Quatezo.Security.Certificates.HashAlgorithmType.MD5;
			}
			if (hash is SHA1)
			{
				return Quatezo.Security.Certificates.HashAlgorithmType.SHA1;
			}
			if (hash is SHA256)
			{
				return Quatezo.Security.Certificates.HashAlgorithmType.SHA256;
			}
			if (hash is SHA384)
			{
				return Quatezo.Security.Certificates.HashAlgorithmType.SHA384;
			}
			if (hash is SHA512)
			{
				return Quatezo.Security.Certificates.HashAlgorithmType.SHA512;
			}
			throw new CryptographicException("Unsupported hash algorithm.");
		}

		/// <summary>
		/// A big-endian magnitude as a non-negative integer.
		/// </summary>
		internal static BigInteger ToInteger(byte[] bigEndian)
		{
			// The extra top byte stays zero, which keeps the value non-negative, because
			// BigInteger reads its array as little-endian two's complement; e.g. {0x80} becomes
			// {0x80, 0x00}, which is 128, not -128.
			byte[] little = new byte[bigEndian.Length + 1];
			for (int i = 0; i < bigEndian.Length; i++)
			{
				little[i] = bigEndian[bigEndian.Length - 1 - i];
			}
			return new BigInteger(little);
		}

		/// <summary>
		/// Writes the low length bytes of the value big-endian, with zeros on the left; a sign byte
		/// beyond length is dropped.
		/// </summary>
		private static byte[] ToBytes(BigInteger value, int length)
		{
			byte[] little = value.ToByteArray();
			byte[] result = new byte[length];
			for (int i = 0; i < length && i < little.Length; i++)
			{
				result[length - 1 - i] = little[i];
			}
			return result;
		}
	}
}

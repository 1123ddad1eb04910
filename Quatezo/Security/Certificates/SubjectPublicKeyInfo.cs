/*
 * Holds a SubjectPublicKeyInfo, either decoded through IAsnSerializable or built from RSA
 * parameters, and turns it into RSAParameters or DSAParameters. Decoding fills the algorithm and
 * the key by child position, and ProcessElements requires both. Key integers are read through the
 * nested Integers list. Unsigned and Signed convert between INTEGER contents and the unsigned
 * big-endian magnitudes that the .NET parameter structs use.
 */
namespace Quatezo.Security.Certificates
{
	using System.Security.Cryptography;
	using Quatezo.Security.Cryptography.Pkcs;

	/// <summary>
	/// SubjectPublicKeyInfo: the key algorithm and the key as a BIT STRING.
	/// </summary>
	internal class SubjectPublicKeyInfo : IAsnSerializable
	{
		private PkcsAlgorithmIdentifier algorithm;
		private AsnBitString publicKey;

		public SubjectPublicKeyInfo()
		{
		}

		public SubjectPublicKeyInfo(RSAParameters parameters)
		{
			// The RSA algorithm identifier carries an encoded NULL (tag 5, length 0) as its
			// parameters.
			algorithm = new PkcsAlgorithmIdentifier(new PkcsObjectIdentifier("1.2.840.113549.1.1.1"), new byte[] { 5, 0 });
			Integers key = new Integers();
			key.Add(new AsnInteger(Signed(parameters.Modulus)));
			key.Add(new AsnInteger(Signed(parameters.Exponent)));
			// The BIT STRING wraps the DER of SEQUENCE {modulus, exponent}, with zero unused bits.
			publicKey = new AsnBitString(AsnEncodingContext.GetEncoded(key), 0);
		}

		/// <summary>
		/// The RSA key: RSAPublicKey {modulus, publicExponent}.
		/// </summary>
		public RSAParameters GetRsaParameters()
		{
			Integers key = new Integers();
			AsnSerializer.Deserialize(key, publicKey.Value);
			// Any other count of integers, such as a missing exponent, is rejected.
			if (key.Count != 2)
			{
				throw new CryptographicException("Invalid RSA public key.");
			}
			RSAParameters parameters = new RSAParameters();
			parameters.Modulus = Unsigned(key[0], 0);
			parameters.Exponent = Unsigned(key[1], 0);
			return parameters;
		}

		/// <summary>
		/// The DSA key: the domain {p, q, g} in the algorithm parameters, y in the BIT STRING.
		/// </summary>
		public DSAParameters GetDsaParameters()
		{
			if (algorithm.Parameters == null)
			{
				throw new CryptographicException("DSA public key without domain parameters.");
			}
			Integers domain = new Integers();
			AsnSerializer.Deserialize(domain, algorithm.Parameters);
			if (domain.Count != 3)
			{
				throw new CryptographicException("Invalid DSA domain parameters.");
			}
			AsnInteger y = new AsnInteger();
			AsnSerializer.Deserialize(y, publicKey.Value);
			DSAParameters parameters = new DSAParameters();
			parameters.P = Unsigned(domain[0], 0);
			parameters.Q = Unsigned(domain[1], 0);
			// G and Y are left-padded to P's length, since DSAParameters expects them that long.
			// Without this, a Y whose top bytes are zero would come out shorter.
			parameters.G = Unsigned(domain[2], parameters.P.Length);
			parameters.Y = Unsigned(y, parameters.P.Length);
			return parameters;
		}

		public byte[] GetEncoded()
		{
			return AsnEncodingContext.GetEncoded(this);
		}

		/// <summary>
		/// Throws unless the key is one of a known algorithm that reads.
		/// </summary>
		public void CheckKey()
		{
			// Reading the key is the check: a malformed RSA or DSA key throws from its getter.
			// GOST keys pass without being read.
			switch (algorithm.GetKeyAlgorithm())
			{
				case KeyAlgorithm.Rsa:
					GetRsaParameters();
					break;
				case KeyAlgorithm.Dsa:
					GetDsaParameters();
					break;
				case KeyAlgorithm.Gost:
					break;
				default:
					throw new CryptographicException("Unsupported public key algorithm (" + algorithm.Oid + ").");
			}
		}

		/// <summary>
		/// The magnitude of a positive INTEGER, left-padded with zeros to the length given.
		/// </summary>
		private static byte[] Unsigned(AsnInteger number, int length)
		{
			byte[] value = number.Value;
			int start = 0;
			// Leading zero bytes are dropped, but at least one byte stays. For example, {0x00,
			// 0x80, 0x01} gives start 1 and the magnitude {0x80, 0x01}, while {0x00} stays {0x00}.
			while (start < value.Length - 1 && value[start] == 0)
			{
				start++;
			}
			// With length 4, the same example becomes {0x00, 0x00, 0x80, 0x01}. A length below the
			// magnitude's size has no effect, so nothing is cut off.
			byte[] result = new byte[System.Math.Max(length, value.Length - start)];
			System.Array.Copy(value, start, result, result.Length - (value.Length - start), value.Length - start);
			return result;
		}

		private static byte[] Signed(byte[] magnitude)
		{
			// A magnitude whose top bit is set, such as {0x80, 0x01}, gets a leading zero so the
			// INTEGER stays positive: {0x00, 0x80, 0x01}. An empty array becomes {0x00}.
			if (magnitude.Length > 0 && magnitude[0] < 0x80)
			{
				return magnitude;
			}
			byte[] value = new byte[magnitude.Length + 1];
			magnitude.CopyTo(value, 1);
			return value;
		}

		void IAsnSerializable.Parse(AsnTag tag, bool constructed, int index)
		{
			AsnSerializer.CheckTag(AsnTag.Sequence, tag, constructed);
		}

		IAsnSerializable IAsnSerializable.GetElementToParse(AsnTag tag, bool constructed, int index)
		{
			// Only the first two children are used, and later ones are skipped.
			switch (index)
			{
				case 0:
					algorithm = new PkcsAlgorithmIdentifier();
					return algorithm;
				case 1:
					publicKey = new AsnBitString();
					return publicKey;
				default:
					return null;
			}
		}

		void IAsnSerializable.Decode(byte[] data, int offset, int count)
		{
		}

		void IAsnSerializable.ProcessElements()
		{
			if (algorithm == null || publicKey == null)
			{
				throw new CryptographicException("Public key info does not contain an algorithm and a key.");
			}
		}

		void IAsnSerializable.Encode(AsnEncodingContext writer)
		{
			writer.EncodeValues(algorithm, publicKey);
		}

		/// <summary>
		/// SEQUENCE OF INTEGER.
		/// </summary>
		private class Integers : SetOf, IAsnSerializable
		{
			public Integers()
				: base(AsnTag.Sequence)
			{
			}

			public new AsnInteger this[int index]
			{
				get { return (AsnInteger)base[index]; }
			}

			IAsnSerializable IAsnSerializable.GetElementToParse(AsnTag tag, bool constructed, int index)
			{
				AsnInteger number = new AsnInteger();
				Add(number);
				return number;
			}
		}
	}
}

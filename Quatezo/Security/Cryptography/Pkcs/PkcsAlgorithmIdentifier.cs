namespace Quatezo.Security.Cryptography.Pkcs
{
	using System;
	using System.Security.Cryptography;
	using Quatezo.Security.Certificates;

	/// <summary>
	/// AlgorithmIdentifier: an algorithm OID and its optional parameters, with the tables that
	/// map OIDs to hash, key and content-encryption algorithms.
	/// </summary>
	internal class PkcsAlgorithmIdentifier : IAsnSerializable
	{
		private const string Md5 = "1.2.840.113549.2.5";
		private const string Sha1 = "1.3.14.3.2.26";
		private const string Sha256 = "2.16.840.1.101.3.4.2.1";
		private const string Sha384 = "2.16.840.1.101.3.4.2.2";
		private const string Sha512 = "2.16.840.1.101.3.4.2.3";
		private const string DesEde3Cbc = "1.2.840.113549.3.7";
		private const string Rc2Cbc = "1.2.840.113549.3.2";
		private const string DesCbc = "1.3.14.3.2.7";
		private const string Aes128Cbc = "2.16.840.1.101.3.4.1.2";
		private const string Aes192Cbc = "2.16.840.1.101.3.4.1.22";
		private const string Aes256Cbc = "2.16.840.1.101.3.4.1.42";
		private const string Gost28147 = "1.2.643.2.2.21";

		private AsnObjectIdentifier algorithm;
		private AsnRawElement parameters;

		public PkcsAlgorithmIdentifier()
		{
		}

		public PkcsAlgorithmIdentifier(PkcsObjectIdentifier oid)
			: this(oid, null)
		{
		}

		/// <summary>
		/// The parameters, when given, are one whole encoding (NULL is 05 00).
		/// </summary>
		public PkcsAlgorithmIdentifier(PkcsObjectIdentifier oid, byte[] encodedParameters)
		{
			algorithm = new AsnObjectIdentifier(oid);
			if (encodedParameters != null)
			{
				parameters = new AsnRawElement();
				AsnSerializer.Deserialize(parameters, encodedParameters);
			}
		}

		public PkcsObjectIdentifier Oid
		{
			get { return algorithm.Oid; }
		}

		/// <summary>
		/// The whole encoding of the parameters, or null when there are none.
		/// </summary>
		internal byte[] Parameters
		{
			get { return parameters == null ? null : parameters.Value; }
		}

		public PkcsAlgorithmIdentifier Clone()
		{
			PkcsAlgorithmIdentifier copy = new PkcsAlgorithmIdentifier();
			copy.algorithm = algorithm;
			if (parameters != null)
			{
				copy.parameters = parameters.Clone();
			}
			return copy;
		}

		/// <summary>
		/// The hash of a digest or signature algorithm.
		/// </summary>
		public HashAlgorithmType GetHashAlgorithm()
		{
			HashAlgorithmType hash;
			if (!TryGetHash(Oid.Value, out hash))
			{
				throw new CryptographicException("Unsupported hash algorithm (" + Oid.Value + ").");
			}
			return hash;
		}

		/// <summary>
		/// The key algorithm of a public key or signature algorithm; A when unknown.
		/// </summary>
		public KeyAlgorithm GetKeyAlgorithm()
		{
			switch (Oid.Value)
			{
				case "1.2.840.113549.1.1.1":
				case "1.2.840.113549.1.1.4":
				case "1.2.840.113549.1.1.5":
				case "1.2.840.113549.1.1.7":
				case "1.2.840.113549.1.1.11":
				case "1.2.840.113549.1.1.12":
				case "1.2.840.113549.1.1.13":
					return KeyAlgorithm.Rsa;
				case "1.2.840.10040.4.1":
				case "1.2.840.10040.4.3":
				case "2.16.840.1.101.3.4.3.2":
					return KeyAlgorithm.Dsa;
				case "1.2.643.2.2.19":
				case "1.2.643.2.2.3":
					return KeyAlgorithm.Gost;
				default:
					return KeyAlgorithm.Unknown;
			}
		}

		/// <summary>
		/// A new instance of the digest algorithm, or null when it is not known.
		/// </summary>
		public HashAlgorithm CreateHashAlgorithm()
		{
			HashAlgorithmType hash;
			if (!TryGetHash(Oid.Value, out hash))
			{
				return null;
			}
			switch (hash)
			{
				case HashAlgorithmType.MD5:
					return MD5.Create();
				case HashAlgorithmType.SHA1:
					return SHA1.Create();
				case HashAlgorithmType.SHA256:
					return SHA256.Create();
				case HashAlgorithmType.SHA384:
					return SHA384.Create();
				default:
					return SHA512.Create();
			}
		}

		private static bool TryGetHash(string oid, out HashAlgorithmType hash)
		{
			switch (oid)
			{
				case Md5:
				case "1.2.840.113549.1.1.4":
					hash = HashAlgorithmType.MD5;
					return true;
				case Sha1:
				case "1.2.840.113549.1.1.5":
				case "1.2.840.10040.4.3":
					hash = HashAlgorithmType.SHA1;
					return true;
				case Sha256:
				case "1.2.840.113549.1.1.11":
				case "2.16.840.1.101.3.4.3.2":
					hash = HashAlgorithmType.SHA256;
					return true;
				case Sha384:
				case "1.2.840.113549.1.1.12":
					hash = HashAlgorithmType.SHA384;
					return true;
				case Sha512:
				case "1.2.840.113549.1.1.13":
					hash = HashAlgorithmType.SHA512;
					return true;
				default:
					hash = HashAlgorithmType.MD5;
					return false;
			}
		}

		/// <summary>
		/// The digest algorithm OID of a hash.
		/// </summary>
		internal static PkcsObjectIdentifier GetDigestOid(HashAlgorithmType hash)
		{
			switch (hash)
			{
				case HashAlgorithmType.MD5:
					return new PkcsObjectIdentifier(Md5);
				case HashAlgorithmType.SHA1:
					return new PkcsObjectIdentifier(Sha1);
				case HashAlgorithmType.SHA256:
					return new PkcsObjectIdentifier(Sha256);
				case HashAlgorithmType.SHA384:
					return new PkcsObjectIdentifier(Sha384);
				case HashAlgorithmType.SHA512:
					return new PkcsObjectIdentifier(Sha512);
				default:
					throw new CryptographicException("Unsupported hash algorithm.");
			}
		}

		/// <summary>
		/// The content-encryption algorithm with the IV (and RC2 key size) of the parameters and
		/// the given key size, or null when the algorithm is not known.
		/// </summary>
		public SymmetricAlgorithm CreateSymmetricAlgorithm(int keyBits)
		{
			SymmetricAlgorithm cipher = CreateCipher(Oid.Value);
			if (cipher == null || parameters == null)
			{
				return null;
			}
			cipher.KeySize = keyBits;
			if (cipher is RC2)
			{
				Rc2CbcParameter rc2Parameters = new Rc2CbcParameter();
				AsnSerializer.Deserialize(rc2Parameters, parameters.Value);
				((RC2)cipher).EffectiveKeySize = rc2Parameters.EffectiveKeySize;
				cipher.IV = rc2Parameters.IV;
			}
			else
			{
				AsnOctetString iv = new AsnOctetString();
				AsnSerializer.Deserialize(iv, parameters.Value);
				cipher.IV = iv.Value;
			}
			return cipher;
		}

		private static SymmetricAlgorithm CreateCipher(string oid)
		{
			SymmetricAlgorithm cipher;
			switch (oid)
			{
				case DesEde3Cbc:
					cipher = TripleDES.Create();
					break;
				case DesCbc:
					cipher = DES.Create();
					break;
				case Rc2Cbc:
					cipher = RC2.Create();
					break;
				case Aes128Cbc:
				case Aes192Cbc:
				case Aes256Cbc:
					cipher = Aes.Create();
					break;
				default:
					return null;
			}
			cipher.Mode = CipherMode.CBC;
			cipher.Padding = PaddingMode.PKCS7;
			return cipher;
		}

		/// <summary>
		/// A new content-encryption algorithm with a random key and IV, and its identifier. A key
		/// length of 0 takes the algorithm's usual one. GOST is left to the platform: no algorithm
		/// is made for it.
		/// </summary>
		public static void CreateContentEncryptionAlgorithm(PkcsObjectIdentifier oid, int keyLength, out SymmetricAlgorithm algorithm, out PkcsAlgorithmIdentifier identifier)
		{
			int defaultLength;
			switch (oid.Value)
			{
				case Gost28147:
					algorithm = null;
					identifier = new PkcsAlgorithmIdentifier(oid);
					return;
				case DesEde3Cbc:
					defaultLength = 192;
					break;
				case DesCbc:
					defaultLength = 64;
					break;
				case Rc2Cbc:
					defaultLength = 128;
					break;
				case Aes128Cbc:
					defaultLength = 128;
					break;
				case Aes192Cbc:
					defaultLength = 192;
					break;
				case Aes256Cbc:
					defaultLength = 256;
					break;
				default:
					throw new CryptographicException("Unsupported encryption algorithm (" + oid.Value + ").");
			}
			if (keyLength == 0)
			{
				keyLength = defaultLength;
			}
			else if (keyLength != defaultLength && oid.Value != Rc2Cbc)
			{
				throw new CryptographicException("Invalid key length for the encryption algorithm.");
			}

			algorithm = CreateCipher(oid.Value);
			algorithm.KeySize = keyLength;
			algorithm.GenerateKey();
			algorithm.GenerateIV();
			IAsnSerializable algorithmParameters;
			if (algorithm is RC2)
			{
				algorithmParameters = new Rc2CbcParameter(keyLength, algorithm.IV);
			}
			else
			{
				algorithmParameters = new AsnOctetString(algorithm.IV, true);
			}
			identifier = new PkcsAlgorithmIdentifier(oid, AsnEncodingContext.GetEncoded(algorithmParameters));
		}

		void IAsnSerializable.Parse(AsnTag tag, bool constructed, int index)
		{
			AsnSerializer.CheckTag(AsnTag.Sequence, tag, constructed);
		}

		/// <summary>
		/// Child 0 is the algorithm, child 1 the parameters (of any kind).
		/// </summary>
		IAsnSerializable IAsnSerializable.GetElementToParse(AsnTag tag, bool constructed, int index)
		{
			switch (index)
			{
				case 0:
					algorithm = new AsnObjectIdentifier();
					return algorithm;
				case 1:
					parameters = new AsnRawElement();
					return parameters;
				default:
					return null;
			}
		}

		void IAsnSerializable.Decode(byte[] data, int offset, int count)
		{
		}

		void IAsnSerializable.ProcessElements()
		{
			if (algorithm == null)
			{
				throw new CryptographicException("Algorithm identifier does not contain an algorithm.");
			}
		}

		void IAsnSerializable.Encode(AsnEncodingContext writer)
		{
			if (parameters == null)
			{
				writer.EncodeValues(algorithm);
			}
			else
			{
				writer.EncodeValues(algorithm, parameters);
			}
		}
	}
}

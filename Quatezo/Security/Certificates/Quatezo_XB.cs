namespace Quatezo.Security.Certificates
{
	using System;
	using System.Security.Cryptography;
	using System.Security.Cryptography.X509Certificates;
	using Quatezo.Security.Cryptography.Pkcs;

	/// <summary>
	/// An X.509 certificate; as an ASN.1 element it is its DER encoding. A certificate found in a
	/// store (Quatezo_OC) has the store's private key, if there is one.
	/// </summary>
	internal class Quatezo_XB : AsnRawElement
	{
		private X509Certificate2 certificate;
		private Quatezo_OC store;

		/// <summary>
		/// For the decoder.
		/// </summary>
		internal Quatezo_XB()
		{
		}

		public Quatezo_XB(byte[] rawData)
			: base(rawData)
		{
			certificate = new X509Certificate2(rawData);
		}

		internal Quatezo_XB(X509Certificate2 certificate, Quatezo_OC store)
			: base(certificate.RawData)
		{
			this.certificate = certificate;
			this.store = store;
		}

		public override void ProcessElements()
		{
			certificate = new X509Certificate2(Value);
		}

		internal X509Certificate2 Certificate
		{
			get { return certificate; }
		}

		/// <summary>
		/// The store the certificate was found in, or null.
		/// </summary>
		public Quatezo_OC Quatezo_C4C
		{
			get { return store; }
		}

		public IntPtr Quatezo_JVC
		{
			get { return certificate.Handle; }
		}

		internal bool HasPrivateKey
		{
			get { return certificate.HasPrivateKey; }
		}

		public Quatezo_ZB Quatezo_ZB
		{
			get { return new Quatezo_SE(new PkcsObjectIdentifier(certificate.PublicKey.Oid.Value)).Quatezo_YBD(); }
		}

		public RSAParameters Quatezo_P4C()
		{
			return Quatezo_P4C(false, true);
		}

		public RSAParameters Quatezo_P4C(bool includePrivateParameters, bool silent)
		{
			return GetRsa(includePrivateParameters).ExportParameters(includePrivateParameters);
		}

		/// <summary>
		/// The key size in bits.
		/// </summary>
		public int Quatezo_T7C()
		{
			return certificate.PublicKey.Key.KeySize;
		}

		public DistinguishedName Quatezo_R5C()
		{
			return new DistinguishedName(certificate.IssuerName.RawData);
		}

		/// <summary>
		/// The serial number as in the certificate: big-endian INTEGER contents.
		/// </summary>
		public byte[] Quatezo_L6C()
		{
			byte[] serial = certificate.GetSerialNumber();
			Array.Reverse(serial);
			return serial;
		}

		/// <summary>
		/// The subject key identifier, or null when the certificate has none.
		/// </summary>
		public byte[] Quatezo_X5C()
		{
			X509Extension extension = certificate.Extensions["2.5.29.14"];
			if (extension == null)
			{
				return null;
			}
			AsnOctetString keyIdentifier = new AsnOctetString();
			AsnSerializer.Deserialize(keyIdentifier, extension.RawData);
			return keyIdentifier.Value;
		}

		/// <summary>
		/// The subjectPublicKey bits.
		/// </summary>
		public byte[] Quatezo_V5C()
		{
			return certificate.GetPublicKey();
		}

		public string Quatezo_S5C()
		{
			return Quatezo_R5C().ToString();
		}

		public string Quatezo_U5C()
		{
			return new DistinguishedName(certificate.SubjectName.RawData).ToString();
		}

		/// <summary>
		/// The subject's common name, or null.
		/// </summary>
		public string Quatezo_Z5C()
		{
			return new DistinguishedName(certificate.SubjectName.RawData).GetCommonName();
		}

		/// <summary>
		/// Checks a signature of a hash with the public key (for DSA, r || s).
		/// </summary>
		public bool Quatezo_U7C(byte[] hash, HashAlgorithmType hashAlgorithm, byte[] signature)
		{
			switch (Quatezo_ZB)
			{
				case Quatezo_ZB.B:
					return GetRsa(false).VerifyHash(hash, signature, GetHashName(hashAlgorithm), RSASignaturePadding.Pkcs1);
				case Quatezo_ZB.C:
					return ((DSA)certificate.PublicKey.Key).VerifySignature(hash, signature);
				default:
					throw new CryptographicException("Unsupported public key algorithm.");
			}
		}

		/// <summary>
		/// Signs a hash with the private key (for DSA, the result is r || s).
		/// </summary>
		public byte[] Quatezo_G8C(byte[] hash, HashAlgorithmType hashAlgorithm, bool silent)
		{
			switch (Quatezo_ZB)
			{
				case Quatezo_ZB.B:
					return GetRsa(true).SignHash(hash, GetHashName(hashAlgorithm), RSASignaturePadding.Pkcs1);
				case Quatezo_ZB.C:
					DSA dsa = certificate.HasPrivateKey ? certificate.PrivateKey as DSA : null;
					if (dsa == null)
					{
						throw new CryptographicException("The certificate has no DSA private key.");
					}
					return dsa.CreateSignature(hash);
				default:
					throw new CryptographicException("Unsupported public key algorithm.");
			}
		}

		/// <summary>
		/// Encrypts a content-encryption key with the RSA public key.
		/// </summary>
		internal byte[] Encrypt(byte[] data, RSAEncryptionPadding padding)
		{
			return GetRsa(false).Encrypt(data, padding);
		}

		/// <summary>
		/// Decrypts a content-encryption key with the RSA private key.
		/// </summary>
		internal byte[] Decrypt(byte[] data, RSAEncryptionPadding padding)
		{
			return GetRsa(true).Decrypt(data, padding);
		}

		private RSA GetRsa(bool privateKey)
		{
			RSA rsa = privateKey ? certificate.GetRSAPrivateKey() : certificate.GetRSAPublicKey();
			if (rsa == null)
			{
				throw new CryptographicException(privateKey ? "The certificate has no RSA private key." : "The certificate has no RSA public key.");
			}
			return rsa;
		}

		private static HashAlgorithmName GetHashName(HashAlgorithmType hashAlgorithm)
		{
			switch (hashAlgorithm)
			{
				case HashAlgorithmType.MD5:
					return HashAlgorithmName.MD5;
				case HashAlgorithmType.SHA1:
					return HashAlgorithmName.SHA1;
				case HashAlgorithmType.SHA256:
					return HashAlgorithmName.SHA256;
				case HashAlgorithmType.SHA384:
					return HashAlgorithmName.SHA384;
				case HashAlgorithmType.SHA512:
					return HashAlgorithmName.SHA512;
				default:
					throw new CryptographicException("Unsupported hash algorithm.");
			}
		}
	}
}

namespace Quatezo.Security.Certificates
{
	using System;
	using System.Security.Cryptography;
	using System.Security.Cryptography.X509Certificates;
	using Quatezo.Security.Cryptography.Pkcs;

	/// <summary>
	/// An X.509 certificate; as an ASN.1 element it is its DER encoding. A certificate found in a
	/// store (CertificateStore) has the store's private key, if there is one.
	/// </summary>
	internal class CertificateWrapper : AsnRawElement
	{
		private X509Certificate2 certificate;
		private CertificateStore store;

		/// <summary>
		/// For the decoder.
		/// </summary>
		internal CertificateWrapper()
		{
		}

		public CertificateWrapper(byte[] rawData)
			: base(rawData)
		{
			certificate = new X509Certificate2(rawData);
		}

		internal CertificateWrapper(X509Certificate2 certificate, CertificateStore store)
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
		public CertificateStore Store
		{
			get { return store; }
		}

		public IntPtr Handle
		{
			get { return certificate.Handle; }
		}

		internal bool HasPrivateKey
		{
			get { return certificate.HasPrivateKey; }
		}

		public KeyAlgorithm KeyAlgorithm
		{
			get { return new PkcsAlgorithmIdentifier(new PkcsObjectIdentifier(certificate.PublicKey.Oid.Value)).GetKeyAlgorithm(); }
		}

		public RSAParameters GetRsaParameters()
		{
			return GetRsaParameters(false, true);
		}

		public RSAParameters GetRsaParameters(bool includePrivateParameters, bool silent)
		{
			return GetRsa(includePrivateParameters).ExportParameters(includePrivateParameters);
		}

		/// <summary>
		/// The key size in bits.
		/// </summary>
		public int GetKeySize()
		{
			return certificate.PublicKey.Key.KeySize;
		}

		public DistinguishedName GetIssuerName()
		{
			return new DistinguishedName(certificate.IssuerName.RawData);
		}

		/// <summary>
		/// The serial number as in the certificate: big-endian INTEGER contents.
		/// </summary>
		public byte[] GetSerialNumber()
		{
			byte[] serial = certificate.GetSerialNumber();
			Array.Reverse(serial);
			return serial;
		}

		/// <summary>
		/// The subject key identifier, or null when the certificate has none.
		/// </summary>
		public byte[] GetSubjectKeyIdentifier()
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
		public byte[] GetPublicKey()
		{
			return certificate.GetPublicKey();
		}

		public string GetIssuer()
		{
			return GetIssuerName().ToString();
		}

		public string GetSubject()
		{
			return new DistinguishedName(certificate.SubjectName.RawData).ToString();
		}

		/// <summary>
		/// The subject's common name, or null.
		/// </summary>
		public string GetCommonName()
		{
			return new DistinguishedName(certificate.SubjectName.RawData).GetCommonName();
		}

		/// <summary>
		/// Checks a signature of a hash with the public key (for DSA, r || s).
		/// </summary>
		public bool VerifyHash(byte[] hash, HashAlgorithmType hashAlgorithm, byte[] signature)
		{
			switch (KeyAlgorithm)
			{
				case KeyAlgorithm.Rsa:
					return GetRsa(false).VerifyHash(hash, signature, GetHashName(hashAlgorithm), RSASignaturePadding.Pkcs1);
				case KeyAlgorithm.Dsa:
					return ((DSA)certificate.PublicKey.Key).VerifySignature(hash, signature);
				default:
					throw new CryptographicException("Unsupported public key algorithm.");
			}
		}

		/// <summary>
		/// Signs a hash with the private key (for DSA, the result is r || s).
		/// </summary>
		public byte[] SignHash(byte[] hash, HashAlgorithmType hashAlgorithm, bool silent)
		{
			switch (KeyAlgorithm)
			{
				case KeyAlgorithm.Rsa:
					return GetRsa(true).SignHash(hash, GetHashName(hashAlgorithm), RSASignaturePadding.Pkcs1);
				case KeyAlgorithm.Dsa:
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

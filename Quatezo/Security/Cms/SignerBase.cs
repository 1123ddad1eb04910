/*
 * Produces signatures with one of two key sources: a PrivateKey supplied by the caller, or an RSA
 * or DSA key pair generated here. The private constructor maps the hash and key algorithm to a
 * signature algorithm identifier and to the hash name used for hashing. The public constructors
 * then add the key. Sign prefers the supplied key, and only a generated key pair can be exported
 * through GetPrivateKey and GetPublicKey.
 */
using System;
using Quatezo.Security.Certificates;
namespace Quatezo.Security.Cms
{
	internal class SignerBase
	{
		/// <summary>
		/// Passed to the supplied key so it knows which hash produced the digest.
		/// </summary>
		private readonly HashAlgorithmType _signatureHashAlgorithm;
		private readonly PkcsObjectIdentifier _signatureAlgorithm;
		/// <summary>
		/// The hash name given to the hash factory and to RSACryptoServiceProvider.SignData, for
		/// example "SHA256".
		/// </summary>
		private readonly string _signatureAlgorithmCSPName;

		private readonly KeyAlgorithm _keyAlgorithm;
		private readonly PrivateKey _privateKey;

		/// <summary>
		/// At most one of the two providers is set, and only by the keyBits constructor.
		/// </summary>
		private readonly System.Security.Cryptography.RSACryptoServiceProvider _rsaProvider;
		private readonly System.Security.Cryptography.DSACryptoServiceProvider _dsaProvider;

		public PkcsObjectIdentifier SignatureAlgorithm
		{
			get { return _signatureAlgorithm; }
		}

		public KeyAlgorithm KeyAlgorithm
		{
			get { return _keyAlgorithm; }
		}

		private SignerBase(
			HashAlgorithmType signatureHashAlgorithm,
			KeyAlgorithm keyAlgorithm)
		{
			// DSA is accepted only with SHA-1, and every other hash throws for a DSA key. For any
			// other key algorithm, the RSA signature identifier of the chosen hash is used.
			switch (signatureHashAlgorithm)
			{
				case HashAlgorithmType.MD5:
					if (keyAlgorithm == KeyAlgorithm.DSA)
					{
						throw new System.Security.Cryptography.CryptographicException("MD5 cannot be used with DSA.");
					}

					_signatureAlgorithm =
						new PkcsObjectIdentifier("1.2.840.113549.1.1.4");
					_signatureAlgorithmCSPName = "MD5";
					break;
				case HashAlgorithmType.SHA1:
					if (keyAlgorithm == KeyAlgorithm.DSA)
					{
						_signatureAlgorithm =
							new PkcsObjectIdentifier("1.2.840.10040.4.3");
					}
					else
					{
						_signatureAlgorithm =
							new PkcsObjectIdentifier("1.2.840.113549.1.1.5");
					}
					_signatureAlgorithmCSPName = "SHA1";
					break;
				case HashAlgorithmType.SHA256:
					if (keyAlgorithm == KeyAlgorithm.DSA)
					{
						throw new System.Security.Cryptography.CryptographicException("SHA-256 cannot be used with DSA.");
					}

					_signatureAlgorithm =
						new PkcsObjectIdentifier("1.2.840.113549.1.1.11");
					_signatureAlgorithmCSPName = "SHA256";
					break;
				case HashAlgorithmType.SHA384:
					if (keyAlgorithm == KeyAlgorithm.DSA)
					{
						throw new System.Security.Cryptography.CryptographicException("SHA-384 cannot be used with DSA.");
					}

					_signatureAlgorithm =
						new PkcsObjectIdentifier("1.2.840.113549.1.1.12");
					_signatureAlgorithmCSPName = "SHA384";
					break;
				case HashAlgorithmType.SHA512:
					if (keyAlgorithm == KeyAlgorithm.DSA)
					{
						throw new System.Security.Cryptography.CryptographicException("SHA-512 cannot be used with DSA.");
					}

					_signatureAlgorithm =
						new PkcsObjectIdentifier("1.2.840.113549.1.1.13");
					_signatureAlgorithmCSPName = "SHA512";
					break;
				default:
					throw new System.ArgumentException(
						"Unsupported signature hash algorithm.",
						"signatureHashAlgorithm");

			}

			_keyAlgorithm = keyAlgorithm;
			_signatureHashAlgorithm = signatureHashAlgorithm;
		}

		public SignerBase(
			HashAlgorithmType signatureHashAlgorithm,
			PrivateKey privateKey) : this(signatureHashAlgorithm, privateKey.KeyAlgorithm)
		{
			_privateKey = privateKey;
		}

		public SignerBase(
			HashAlgorithmType signatureHashAlgorithm,
			KeyAlgorithm keyAlgorithm,
			int keyBits) : this(signatureHashAlgorithm, keyAlgorithm)
		{
			// Generates a new key pair of keyBits bits. Any algorithm other than RSA or DSA throws
			// here, after the hash checks have already passed.
			switch (keyAlgorithm)
			{
				case KeyAlgorithm.DSA:
					_dsaProvider = new System.Security.Cryptography.DSACryptoServiceProvider(keyBits);
					break;
				case KeyAlgorithm.Rsa:
					_rsaProvider = new System.Security.Cryptography.RSACryptoServiceProvider(keyBits);
					break;
				default:
					throw new System.Security.Cryptography.CryptographicException("Unsupported key algorithm.");
			}
		}

		public Pkcs8PrivateKeyInfo GetPrivateKey()
		{
			// Only a generated pair can be exported; an instance built from a PrivateKey has no
			// provider and throws.
			if (_rsaProvider != null)
			{
				System.Security.Cryptography.RSAParameters parameters = _rsaProvider.ExportParameters(true);

				return new Pkcs8PrivateKeyInfo(parameters);
			}
			else if (_dsaProvider != null)
			{
				System.Security.Cryptography.DSAParameters parameters = _dsaProvider.ExportParameters(true);

				return new Pkcs8PrivateKeyInfo(parameters);
			}
			else
			{
				throw new System.Security.Cryptography.CryptographicException("Unable to construct private key info.");
			}
		}

		public SubjectPublicKeyInfo GetPublicKey()
		{
			if (_rsaProvider != null)
			{
				System.Security.Cryptography.RSAParameters parameters = _rsaProvider.ExportParameters(false);

				return new SubjectPublicKeyInfo(parameters);
			}
			else if (_dsaProvider != null)
			{
				System.Security.Cryptography.DSAParameters parameters = _dsaProvider.ExportParameters(false);

				return new SubjectPublicKeyInfo(parameters);
			}
			else
			{
				throw new System.Security.Cryptography.CryptographicException("Unable to construct public key info.");
			}
		}

		public byte[] Sign(byte[] data)
		{
			// A supplied key takes precedence. The data is hashed here first because SignHash
			// takes a digest, not the data itself.
			if (_privateKey != null)
			{
				System.Security.Cryptography.HashAlgorithm hashAlgorithm =
					(System.Security.Cryptography.HashAlgorithm)CryptoFactory.CreateFromName(_signatureAlgorithmCSPName, true);
				byte[] hash = hashAlgorithm.ComputeHash(data);

				return _privateKey.SignHash(hash, _signatureHashAlgorithm, true);
			}
			else if (_rsaProvider != null)
			{
				return _rsaProvider.SignData(data, _signatureAlgorithmCSPName);
			}
			else if (_dsaProvider != null)
			{
				// DSACryptoServiceProvider.SignData hashes with SHA-1, which matches the
				// constructor allowing only SHA-1 for DSA.
				return _dsaProvider.SignData(data);
			}
			else
			{
				throw new System.Security.Cryptography.CryptographicException("Unable to sign hash.");
			}
		}
	}
}

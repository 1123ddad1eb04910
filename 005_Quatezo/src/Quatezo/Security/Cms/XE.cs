using System;
using Quatezo.Security.Certificates;
namespace Quatezo.Security.Cms
{
	/// <summary>
	/// Represents a collection of cryptographic attribute objects that are associated with a signer.
	/// </summary>
	internal class SetOfSignerAttributes
		: SetOf
		, IAsnSerializable
	{
		internal SetOfSignerAttributes()
			: base(AsnTag.SetOf)
		{
		}

		IAsnSerializable IAsnSerializable.GetElementToParse(
			AsnTag tag,
			bool popTagValue,
			int parsingMetaID)
		{
			// Each element is appended before it is parsed, so the set holds attributes in encoded
			// order.
			IAsnSerializable elementToParse = new SignerAttribute();

			base.Add(elementToParse);

			return elementToParse;
		}

		/// <summary>
		/// Gets or sets the element at the specified index.
		/// </summary>
		/// <returns>
		/// The element at the specified index.
		/// </returns>
		public new SignerAttribute this[int index]
		{
			get { return (SignerAttribute)base[index]; }
			set { base[index] = value; }
		}

		/// <summary>
		/// Gets a specific signer attribute based on the provided OID
		/// </summary>
		public SignerAttribute this[string oid]
		{
			get
			{
				if (oid == null)
				{
					throw new ArgumentNullException("oid");
				}

				SignerAttribute retVal = null;
				// Returns the first attribute whose OID string equals oid exactly, or null when
				// none does.
				foreach (SignerAttribute item in this)
				{
					if (item.Oid.Value == oid)
					{
						retVal = item;
						break;
					}
				}
				return retVal;
			}
		}

		/// <summary>
		/// Adds an item to the list.
		/// </summary>
		public void Add(SignerAttribute attribute)
		{
			if (attribute == null)
			{
				throw new ArgumentNullException("attribute");
			}

			base.Add(attribute);
		}

		/// <summary>
		/// Removes the first occurrence of a specific object from the
		/// collection.
		/// </summary>
		public void Remove(SignerAttribute attribute)
		{
			if (attribute == null)
			{
				throw new ArgumentNullException("attribute");
			}
			base.Remove(attribute);
		}

		internal void Remove(string oid)
		{
			if (oid == null)
			{
				throw new ArgumentNullException("oid");
			}

			for (int index = 0; index < this.Count; index++)
			{
				if (((SignerAttribute)this[index]).Oid.Value == oid)
				{
					this.RemoveAt(index);
					// Step back so the element that slid into the removed slot is checked as well.
					// With matches at 1 and 2, removing 1 moves the second match to 1, which is
					// then tested again. Every match is removed, not just the first.
					index--;
				}
			}
		}

		/// <summary>
		/// Copies the elements of this collection to an array, starting at a specified
		///  array index.
		/// </summary>
		public void CopyTo(SignerAttribute[] array, int index)
		{
			base.CopyTo(array, index);
		}
	}
	
	internal class SignerBase
	{
		private readonly HashAlgorithmType _signatureHashAlgorithm;
		private readonly PkcsObjectIdentifier _signatureAlgorithm;
		private readonly string _signatureAlgorithmCSPName;

		private readonly KeyAlgorithm _keyAlgorithm;
		private readonly PrivateKey _privateKey;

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

		/// <summary>
		/// Maps the hash and key algorithm to the signature OID and the hash name handed to the
		/// CSP. DSA is accepted only with SHA-1. Any key algorithm other than DSA gets the RSA OIDs
		/// here. A hash not listed throws ArgumentException.
		/// </summary>
		private SignerBase(
			HashAlgorithmType signatureHashAlgorithm,
			KeyAlgorithm keyAlgorithm)
		{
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

		/// <summary>
		/// Signing goes through the given key and no provider is created, so GetPrivateKey and
		/// GetPublicKey throw for this signer.
		/// </summary>
		public SignerBase(
			HashAlgorithmType signatureHashAlgorithm,
			PrivateKey privateKey) : this(signatureHashAlgorithm, privateKey.KeyAlgorithm)
		{
			_privateKey = privateKey;
		}

		/// <summary>
		/// Generates a new key pair of keyBits in a CSP. Key algorithms other than DSA and Rsa pass
		/// the chained constructor but fail here.
		/// </summary>
		public SignerBase(
			HashAlgorithmType signatureHashAlgorithm,
			KeyAlgorithm keyAlgorithm,
			int keyBits) : this(signatureHashAlgorithm, keyAlgorithm)
		{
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
			if (_rsaProvider != null)
			{
				// Passing true includes the private parameters.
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
			// A supplied private key takes precedence over a generated provider. The hash is
			// computed here and only the hash is signed.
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
				// No hash name is passed, so DSACryptoServiceProvider.SignData uses SHA-1, the
				// only hash the constructor allows with DSA.
				return _dsaProvider.SignData(data);
			}
			else
			{
				throw new System.Security.Cryptography.CryptographicException("Unable to sign hash.");
			}
		}
	}
}

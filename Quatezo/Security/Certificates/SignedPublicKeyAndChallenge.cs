/*
 * Decodes a DER-encoded signed public key and challenge and checks both its signature and its
 * challenge string. The constructor runs the serializer, which creates the three outer fields by
 * tag and then calls ProcessElements. That method requires all three fields and decodes the raw
 * bytes of the first into a PublicKeyAndChallenge. Verify hashes those same raw bytes with the
 * hash named by the signature algorithm identifier and checks them against the signature using the
 * key that the structure itself carries. Only after that does it compare the challenge.
 */
namespace Quatezo.Security.Certificates
{
	using Quatezo.Security.Cryptography.Pkcs;

	/// <summary>
	/// Represents Signed Public Key And Challenge.
	/// </summary>
	internal class SignedPublicKeyAndChallenge : IAsnSerializable
	{
		/// <summary>
		/// Kept as raw encoded bytes because these exact bytes are what the signature covers.
		/// Verify checks the signature over them, and ProcessElements decodes them into
		/// publicKeyAndChallenge.
		/// </summary>
		private AsnRawElement publicKeyAndChallengeData;
		private PkcsAlgorithmIdentifier signatureAlgorithm;
		private AsnBitString signature;

		/// <summary>
		/// Set only in ProcessElements, after all three outer fields are confirmed present.
		/// </summary>
		private PublicKeyAndChallenge publicKeyAndChallenge;

		/// <summary>
		/// Initializes a new SPKAC with the specified DER encoding.
		/// </summary>
		/// <param name="encoded">DER-encoded SPKAC.</param>
		public SignedPublicKeyAndChallenge(byte[] encoded)
		{
			AsnSerializer.Deserialize(this, encoded);
		}

		/// <summary>
		/// Verifies the SPKAC signature.
		/// </summary>
		/// <param name="challenge">Challenge</param>
		/// <returns>
		/// <b>true</b> if the signature is valid, <b>false</b> if it's not.
		/// </returns>
		public bool Verify(string challenge)
		{
			// Get hash algorithm.
			System.Security.Cryptography.HashAlgorithm hashAlgorithm;

			// The hash is resolved before the key type, so an unsupported hash throws
			// CryptographicException even when the key type is supported. The SHA-2 variants come
			// from CryptoFactory by name rather than from a static Create method.
			switch (signatureAlgorithm.GetHashAlgorithm())
			{
				case HashAlgorithmType.MD5:
					hashAlgorithm = System.Security.Cryptography.MD5.Create();
					break;
				case HashAlgorithmType.SHA1:
					hashAlgorithm = System.Security.Cryptography.SHA1.Create();
					break;
				case HashAlgorithmType.SHA256:
					hashAlgorithm = (System.Security.Cryptography.HashAlgorithm)CryptoFactory.CreateFromName("SHA256", true);
					break;
				case HashAlgorithmType.SHA384:
					hashAlgorithm = (System.Security.Cryptography.HashAlgorithm)CryptoFactory.CreateFromName("SHA384", true);
					break;
				case HashAlgorithmType.SHA512:
					hashAlgorithm = (System.Security.Cryptography.HashAlgorithm)CryptoFactory.CreateFromName("SHA512", true);
					break;
				default:
					throw new System.Security.Cryptography.CryptographicException("Unsupported hash algorithm.");
			}

			// Verify signature.
			switch (signatureAlgorithm.GetKeyAlgorithm())
			{
				case KeyAlgorithm.Rsa:
					// RSA
					System.Security.Cryptography.RSAParameters rsaParameters;
					// The key comes from the decoded inner structure, so the signature is checked
					// against the key it vouches for.
					rsaParameters = publicKeyAndChallenge.PublicKeyInfo.GetRsaParameters();

					// FipsAlgorithmsOnly switches to the framework's CryptoServiceProvider
					// classes; otherwise ManagedRsa performs the check.
					if (!Quatezo.Security.SecuritySettings.FipsAlgorithmsOnly)
					{
						// Not FIPS
						ManagedRsa rsa;
						rsa = new ManagedRsa();
						rsa.ImportParameters(rsaParameters);

						// A failed check returns false at once, so the challenge is never compared
						// when the signature is bad.
						if (!rsa.VerifyData(publicKeyAndChallengeData.Value, hashAlgorithm, signature.Value))
						{
							return false;
						}
					}
					else
					{
						// FIPS
						System.Security.Cryptography.RSACryptoServiceProvider rsaProvider;
						rsaProvider = new System.Security.Cryptography.RSACryptoServiceProvider();
						rsaProvider.ImportParameters(rsaParameters);

						if (!rsaProvider.VerifyData(publicKeyAndChallengeData.Value, hashAlgorithm, signature.Value))
						{
							return false;
						}
					}
					break;
				case KeyAlgorithm.Dsa:
					{
						// DSA
						System.Security.Cryptography.DSAParameters dsaParameters;
						dsaParameters = publicKeyAndChallenge.PublicKeyInfo.GetDsaParameters();

						if (!Quatezo.Security.SecuritySettings.FipsAlgorithmsOnly)
						{
							// Not FIPS
							ManagedDsa dsa;
							dsa = new ManagedDsa();
							dsa.ImportParameters(dsaParameters);

							if (!dsa.VerifyData(publicKeyAndChallengeData.Value, hashAlgorithm, signature.Value))
							{
								return false;
							}
						}
						else
						{
							// FIPS
							System.Security.Cryptography.DSACryptoServiceProvider dsaProvider;
							dsaProvider = new System.Security.Cryptography.DSACryptoServiceProvider();
							dsaProvider.ImportParameters(dsaParameters);

							if (!dsaProvider.VerifyData(publicKeyAndChallengeData.Value, signature.Value))
							{
								return false;
							}
						}
						break;
					}
				default:
					throw new System.Security.Cryptography.CryptographicException("Unsupported signature algorithm.");
			}

			// Compare challenge.
			if (publicKeyAndChallenge.Challenge != challenge)
			{
				// Reached only once the signature has verified. String != is ordinal and
				// case-sensitive, so an argument of "abc" against a stored "ABC" returns false.
				return false;
			}

			return true;
		}

		public SubjectPublicKeyInfo PublicKeyInfo
		{
			get
			{
				return publicKeyAndChallenge.PublicKeyInfo;
			}
		}

		void IAsnSerializable.Parse(AsnTag tagClass, bool constructed, int tag)
		{
			AsnSerializer.CheckTag(AsnTag.Sequence, tagClass, constructed);
		}

		IAsnSerializable IAsnSerializable.GetElementToParse(AsnTag tagClass, bool constructed, int tag)
		{
			// The tag value picks the field to fill: 0 keeps the inner structure undecoded, 1
			// holds the signature algorithm and 2 holds the signature. Any other tag returns null.
			int selector = tag;
			switch (selector)
			{
				case 0:
					publicKeyAndChallengeData = new AsnRawElement();
					return publicKeyAndChallengeData;

				case 1:
					signatureAlgorithm = new PkcsAlgorithmIdentifier();
					return signatureAlgorithm;

				case 2:
					signature = new AsnBitString();
					return signature;

				default:
					return null;
			}
		}

		void IAsnSerializable.Decode(byte[] data, int offset, int count)
		{
		}

		void IAsnSerializable.ProcessElements()
		{
			if (publicKeyAndChallengeData == null)
			{
				throw new System.Security.Cryptography.CryptographicException("Public key and challenge not found in SPKAC.");
			}
			if (signatureAlgorithm == null)
			{
				throw new System.Security.Cryptography.CryptographicException("Signature algorithm not found in SPKAC.");
			}
			if (signature == null)
			{
				throw new System.Security.Cryptography.CryptographicException("Signature not found in SPKAC.");
			}

			// Decoding the inner bytes here makes a malformed inner structure fail inside the
			// constructor, instead of surfacing later in Verify or PublicKeyInfo.
			publicKeyAndChallenge = new PublicKeyAndChallenge();
			AsnSerializer.Deserialize(publicKeyAndChallenge, publicKeyAndChallengeData.Value);
		}

		void IAsnSerializable.Encode(AsnEncodingContext writer)
		{
			// Writes the raw inner element rather than the decoded publicKeyAndChallenge, which
			// keeps the bytes the signature was made over.
			writer.EncodeValues(publicKeyAndChallengeData, signatureAlgorithm, signature);
		}
	}
}

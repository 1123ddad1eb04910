/*
 * Holds one key-transport recipient of an enveloped message, either built from a recipient
 * certificate or filled in child by child by the decoder. When writing, the content-encryption key
 * comes from the owning message and is encrypted with the certificate's RSA key on first use. When
 * reading, the key is decrypted with the resolved certificate's private key. The key-encryption
 * algorithm OID picks OAEP with SHA-1 or PKCS #1 v1.5 padding for both directions.
 */
namespace Quatezo.Security.Cryptography.Pkcs
{
	using System.Security.Cryptography;
	using Quatezo.Security.Certificates;

	/// <summary>
	/// KeyTransRecipientInfo: the content-encryption key encrypted with the recipient's RSA key
	/// (PKCS #1 v1.5, or OAEP when the message says so).
	/// </summary>
	internal class KeyTransRecipientInfo : RecipientInfo, IAsnSerializable
	{
		private const string RsaEncryption = "1.2.840.113549.1.1.1";
		private const string RsaOaep = "1.2.840.113549.1.1.7";

		private AsnInteger version;
		private SubjectIdentifier recipientId;
		private PkcsAlgorithmIdentifier keyEncryptionAlgorithm;
		private AsnOctetString encryptedKey;

		internal KeyTransRecipientInfo()
		{
		}

		/// <summary>
		/// A recipient named by the issuer and serial number of its certificate.
		/// </summary>
		public KeyTransRecipientInfo(CertificateWrapper certificate)
			: base(certificate)
		{
			recipientId = new SubjectIdentifier(new IssuerAndSerialNumber(certificate.GetIssuerName(), certificate.GetSerialNumber()));
			// The parameters 05 00 are the encoded NULL, so a recipient built here always uses
			// PKCS #1 v1.5 padding.
			keyEncryptionAlgorithm = new PkcsAlgorithmIdentifier(new PkcsObjectIdentifier(RsaEncryption), new byte[] { 5, 0 });
		}

		public override SubjectIdentifier RecipientIdentifier
		{
			get { return recipientId; }
		}

		public override int Version
		{
			// Version 2 goes with the key-identifier form of the recipient id and 0 with issuer
			// and serial number.
			get { return recipientId.Type == SubjectIdentifierType.SubjectKeyIdentifier ? 2 : 0; }
		}

		/// <summary>
		/// Encrypts the message's key for the recipient's certificate the first time it is asked.
		/// </summary>
		public override byte[] EncryptedKey
		{
			get
			{
				if (encryptedKey == null)
				{
					// Without an owner there is no key to encrypt, so this throws rather than
					// returning null.
					byte[] key = Owner == null ? null : Owner.GetContentEncryptionKey();
					if (key == null || Certificate == null)
					{
						throw new CryptographicException("The content-encryption key cannot be encrypted for this recipient.");
					}
					// The result is cached, so later reads and Encode reuse the same ciphertext
					// instead of encrypting again.
					encryptedKey = new AsnOctetString(Certificate.Encrypt(key, Padding), false);
				}
				return encryptedKey.Value;
			}
		}

		/// <summary>
		/// Sets the encrypted key, as made elsewhere.
		/// </summary>
		public void SetEncryptedKey(byte[] value)
		{
			encryptedKey = new AsnOctetString(value, true);
		}

		private RSAEncryptionPadding Padding
		{
			get { return keyEncryptionAlgorithm.Oid.Value == RsaOaep ? RSAEncryptionPadding.OaepSHA1 : RSAEncryptionPadding.Pkcs1; }
		}

		public override byte[] DecryptContentEncryptionKey(bool silent)
		{
			string algorithm = keyEncryptionAlgorithm.Oid.Value;
			// Null also covers a recipient read without its private key and any key-encryption OID
			// other than the two RSA ones.
			if (!HasPrivateKey || encryptedKey == null || (algorithm != RsaEncryption && algorithm != RsaOaep))
			{
				return null;
			}
			try
			{
				return Certificate.Decrypt(encryptedKey.Value, Padding);
			}
			catch (CryptographicException)
			{
				// A decryption failure also yields null, so callers can try the next recipient.
				return null;
			}
		}

		public override RecipientInfo Clone()
		{
			// The copy shares the identifier, algorithm and encrypted-key objects with the
			// original. Its owner is cleared, so it gets a key to encrypt only after it is added
			// to a collection, which sets the owner.
			KeyTransRecipientInfo copy = (KeyTransRecipientInfo)MemberwiseClone();
			copy.SetOwner(null);
			return copy;
		}

		void IAsnSerializable.Parse(AsnTag tag, bool constructed, int index)
		{
			AsnSerializer.CheckTag(AsnTag.Sequence, tag, constructed);
		}

		/// <summary>
		/// version, rid (issuer and serial, or [0] key identifier), keyEncryptionAlgorithm,
		/// encryptedKey.
		/// </summary>
		IAsnSerializable IAsnSerializable.GetElementToParse(AsnTag tag, bool constructed, int index)
		{
			if (index == 0)
			{
				version = new AsnInteger();
				return version;
			}
			if (recipientId == null)
			{
				switch (index)
				{
					case 1:
						recipientId = new SubjectIdentifier(SubjectIdentifierType.IssuerAndSerialNumber);
						return recipientId.GetElement();
					case 0x10000:
						recipientId = new SubjectIdentifier(SubjectIdentifierType.SubjectKeyIdentifier);
						return recipientId.GetElement();
					default:
						return null;
				}
			}
			// Subtracting the identifier's offset lines up both forms. With issuer and serial the
			// algorithm arrives as index 2, and 2 - 2 gives case 0. With the key identifier it
			// arrives as index 1, and 1 - 1 also gives 0.
			switch (index - (recipientId.Type == SubjectIdentifierType.IssuerAndSerialNumber ? 2 : 1))
			{
				case 0:
					keyEncryptionAlgorithm = new PkcsAlgorithmIdentifier();
					return keyEncryptionAlgorithm;
				case 1:
					encryptedKey = new AsnOctetString();
					return encryptedKey;
				default:
					return null;
			}
		}

		void IAsnSerializable.Decode(byte[] data, int offset, int count)
		{
		}

		void IAsnSerializable.ProcessElements()
		{
			if (recipientId == null || keyEncryptionAlgorithm == null || encryptedKey == null)
			{
				throw new CryptographicException("Key transport recipient info is incomplete.");
			}
		}

		void IAsnSerializable.Encode(AsnEncodingContext writer)
		{
			// Reading EncryptedKey here triggers encryption when the key was not read or set
			// before.
			writer.EncodeValues(new AsnInteger(Version), recipientId.GetElement(), keyEncryptionAlgorithm, new AsnOctetString(EncryptedKey, false));
		}
	}
}

namespace Quatezo.Security.Cryptography.Pkcs
{
	using System.Security.Cryptography;
	using Quatezo.Security.Certificates;

	/// <summary>
	/// KeyTransRecipientInfo: the content-encryption key encrypted with the recipient's RSA key
	/// (PKCS #1 v1.5, or OAEP when the message says so).
	/// </summary>
	internal class Quatezo_UG : Quatezo_TG, IAsnSerializable
	{
		private const string RsaEncryption = "1.2.840.113549.1.1.1";
		private const string RsaOaep = "1.2.840.113549.1.1.7";

		private AsnInteger version;
		private SubjectIdentifier recipientId;
		private Quatezo_SE keyEncryptionAlgorithm;
		private AsnOctetString encryptedKey;

		internal Quatezo_UG()
		{
		}

		/// <summary>
		/// A recipient named by the issuer and serial number of its certificate.
		/// </summary>
		public Quatezo_UG(CertificateWrapper certificate)
			: base(certificate)
		{
			recipientId = new SubjectIdentifier(new IssuerAndSerialNumber(certificate.GetIssuerName(), certificate.GetSerialNumber()));
			keyEncryptionAlgorithm = new Quatezo_SE(new PkcsObjectIdentifier(RsaEncryption), new byte[] { 5, 0 });
		}

		public override SubjectIdentifier Quatezo_Y7D
		{
			get { return recipientId; }
		}

		public override int Quatezo_G8D
		{
			get { return recipientId.Type == SubjectIdentifierType.C ? 2 : 0; }
		}

		/// <summary>
		/// Encrypts the message's key for the recipient's certificate the first time it is asked.
		/// </summary>
		public override byte[] Quatezo_A8D
		{
			get
			{
				if (encryptedKey == null)
				{
					byte[] key = Owner == null ? null : Owner.Quatezo_T7D();
					if (key == null || Quatezo_XB == null)
					{
						throw new CryptographicException("The content-encryption key cannot be encrypted for this recipient.");
					}
					encryptedKey = new AsnOctetString(Quatezo_XB.Encrypt(key, Padding), false);
				}
				return encryptedKey.Value;
			}
		}

		/// <summary>
		/// Sets the encrypted key, as made elsewhere.
		/// </summary>
		public void Quatezo_Z7D(byte[] value)
		{
			encryptedKey = new AsnOctetString(value, true);
		}

		private RSAEncryptionPadding Padding
		{
			get { return keyEncryptionAlgorithm.Quatezo_U4C.Value == RsaOaep ? RSAEncryptionPadding.OaepSHA1 : RSAEncryptionPadding.Pkcs1; }
		}

		public override byte[] Quatezo_K7C(bool silent)
		{
			string algorithm = keyEncryptionAlgorithm.Quatezo_U4C.Value;
			if (!Quatezo_R6C || encryptedKey == null || (algorithm != RsaEncryption && algorithm != RsaOaep))
			{
				return null;
			}
			try
			{
				return Quatezo_XB.Decrypt(encryptedKey.Value, Padding);
			}
			catch (CryptographicException)
			{
				return null;
			}
		}

		public override Quatezo_TG Quatezo_K1C()
		{
			Quatezo_UG copy = (Quatezo_UG)MemberwiseClone();
			copy.Quatezo_D8D(null);
			return copy;
		}

		void IAsnSerializable.Parse(AsnTag tag, bool constructed, int index)
		{
			AsnSerializer.CheckTag(AsnTag.M, tag, constructed);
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
						recipientId = new SubjectIdentifier(SubjectIdentifierType.B);
						return recipientId.GetElement();
					case 0x10000:
						recipientId = new SubjectIdentifier(SubjectIdentifierType.C);
						return recipientId.GetElement();
					default:
						return null;
				}
			}
			switch (index - (recipientId.Type == SubjectIdentifierType.B ? 2 : 1))
			{
				case 0:
					keyEncryptionAlgorithm = new Quatezo_SE();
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
			writer.EncodeValues(new AsnInteger(Quatezo_G8D), recipientId.GetElement(), keyEncryptionAlgorithm, new AsnOctetString(Quatezo_A8D, false));
		}
	}
}

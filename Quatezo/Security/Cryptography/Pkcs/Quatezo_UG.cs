namespace Quatezo.Security.Cryptography.Pkcs
{
	using System.Security.Cryptography;
	using Quatezo.Security.Certificates;

	/// <summary>
	/// KeyTransRecipientInfo: the content-encryption key encrypted with the recipient's RSA key
	/// (PKCS #1 v1.5, or OAEP when the message says so).
	/// </summary>
	internal class Quatezo_UG : Quatezo_TG, Quatezo_GB
	{
		private const string RsaEncryption = "1.2.840.113549.1.1.1";
		private const string RsaOaep = "1.2.840.113549.1.1.7";

		private Quatezo_NB version;
		private Quatezo_MH recipientId;
		private Quatezo_SE keyEncryptionAlgorithm;
		private Quatezo_RB encryptedKey;

		internal Quatezo_UG()
		{
		}

		/// <summary>
		/// A recipient named by the issuer and serial number of its certificate.
		/// </summary>
		public Quatezo_UG(Quatezo_XB certificate)
			: base(certificate)
		{
			recipientId = new Quatezo_MH(new Quatezo_LH(certificate.Quatezo_R5C(), certificate.Quatezo_L6C()));
			keyEncryptionAlgorithm = new Quatezo_SE(new Quatezo_GE(RsaEncryption), new byte[] { 5, 0 });
		}

		public override Quatezo_MH Quatezo_Y7D
		{
			get { return recipientId; }
		}

		public override int Quatezo_G8D
		{
			get { return recipientId.Quatezo_JAA == Quatezo_QH.C ? 2 : 0; }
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
					encryptedKey = new Quatezo_RB(Quatezo_XB.Encrypt(key, Padding), false);
				}
				return encryptedKey.Quatezo_J1C;
			}
		}

		/// <summary>
		/// Sets the encrypted key, as made elsewhere.
		/// </summary>
		public void Quatezo_Z7D(byte[] value)
		{
			encryptedKey = new Quatezo_RB(value, true);
		}

		private RSAEncryptionPadding Padding
		{
			get { return keyEncryptionAlgorithm.Quatezo_U4C.Quatezo_J1C == RsaOaep ? RSAEncryptionPadding.OaepSHA1 : RSAEncryptionPadding.Pkcs1; }
		}

		public override byte[] Quatezo_K7C(bool silent)
		{
			string algorithm = keyEncryptionAlgorithm.Quatezo_U4C.Quatezo_J1C;
			if (!Quatezo_R6C || encryptedKey == null || (algorithm != RsaEncryption && algorithm != RsaOaep))
			{
				return null;
			}
			try
			{
				return Quatezo_XB.Decrypt(encryptedKey.Quatezo_J1C, Padding);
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

		void Quatezo_GB.Quatezo_CTC(Quatezo_FB tag, bool constructed, int index)
		{
			Quatezo_JB.Quatezo_B1C(Quatezo_FB.M, tag, constructed);
		}

		/// <summary>
		/// version, rid (issuer and serial, or [0] key identifier), keyEncryptionAlgorithm,
		/// encryptedKey.
		/// </summary>
		Quatezo_GB Quatezo_GB.Quatezo_C1C(Quatezo_FB tag, bool constructed, int index)
		{
			if (index == 0)
			{
				version = new Quatezo_NB();
				return version;
			}
			if (recipientId == null)
			{
				switch (index)
				{
					case 1:
						recipientId = new Quatezo_MH(Quatezo_QH.B);
						return recipientId.Quatezo_EEE();
					case 0x10000:
						recipientId = new Quatezo_MH(Quatezo_QH.C);
						return recipientId.Quatezo_EEE();
					default:
						return null;
				}
			}
			switch (index - (recipientId.Quatezo_JAA == Quatezo_QH.B ? 2 : 1))
			{
				case 0:
					keyEncryptionAlgorithm = new Quatezo_SE();
					return keyEncryptionAlgorithm;
				case 1:
					encryptedKey = new Quatezo_RB();
					return encryptedKey;
				default:
					return null;
			}
		}

		void Quatezo_GB.Quatezo_D1C(byte[] data, int offset, int count)
		{
		}

		void Quatezo_GB.Quatezo_I2B()
		{
			if (recipientId == null || keyEncryptionAlgorithm == null || encryptedKey == null)
			{
				throw new CryptographicException("Key transport recipient info is incomplete.");
			}
		}

		void Quatezo_GB.Quatezo_E1C(Quatezo_LB writer)
		{
			writer.Quatezo_P2C(new Quatezo_NB(Quatezo_G8D), recipientId.Quatezo_EEE(), keyEncryptionAlgorithm, new Quatezo_RB(Quatezo_A8D, false));
		}
	}
}

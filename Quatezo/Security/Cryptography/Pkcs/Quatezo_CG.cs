namespace Quatezo.Security.Cryptography.Pkcs {
	/// <summary>
	/// PBES2 parameters: a key derivation algorithm followed by an encryption scheme, and both are
	/// required after decoding.
	/// </summary>
	internal class Quatezo_CG : Quatezo_GB /* AsnEncodedData */
	{
		private Quatezo_SE /* AlgorithmIdentifier */ keyDerivationFunc;
		private Quatezo_SE /* AlgorithmIdentifier */ encryptionScheme;

		public Quatezo_SE Quatezo_E9D {
			get { return keyDerivationFunc; }
		}

		public Quatezo_SE Quatezo_F9D {
			get { return encryptionScheme; }
		}

		public Quatezo_CG() {
		}

		public Quatezo_CG(Quatezo_SE keyDerivation, Quatezo_SE encryption) {
			keyDerivationFunc = keyDerivation;
			encryptionScheme = encryption;
		}

		void Quatezo_GB.Quatezo_CTC(Quatezo_FB tag, bool constructed, int index) {
			Quatezo_JB.Quatezo_B1C(Quatezo_FB.M, tag, constructed);
		}

		/// <summary>
		/// Index 0 is the key derivation function and index 1 is the encryption scheme. Any other
		/// field is ignored.
		/// </summary>
		Quatezo_GB Quatezo_GB.Quatezo_C1C(Quatezo_FB tag, bool constructed, int index) {
			switch (index) {
			case 0x00:
				keyDerivationFunc = new Quatezo_SE();
				return keyDerivationFunc;
			case 0x01:
				encryptionScheme = new Quatezo_SE();
				return encryptionScheme;
			}
			return null;
		}

		void Quatezo_GB.Quatezo_D1C(byte[] buffer, int offset, int count) {
		}

		void Quatezo_GB.Quatezo_I2B() {
			if (keyDerivationFunc == null) {
throw new System.Security.Cryptography.CryptographicException("Key derivation algorithm not found in PBES2Parameters.");
			}
			if (encryptionScheme == null) {
throw new System.Security.Cryptography.CryptographicException("Key encryption algorithm not found in PBES2Parameters.");
			}
		}

		void Quatezo_GB.Quatezo_E1C(Quatezo_LB writer) {
			Quatezo_LB target = writer;
			target.Quatezo_P2C(new Quatezo_GB[] { keyDerivationFunc, encryptionScheme });
		}
	}
}

namespace Quatezo.Security.Cryptography.Pkcs {
	/// <summary>
	/// PBES2 parameters: a key derivation algorithm followed by an encryption scheme, and both are
	/// required after decoding.
	/// </summary>
	internal class Quatezo_CG : IAsnSerializable /* AsnEncodedData */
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

		void IAsnSerializable.Parse(AsnTag tag, bool constructed, int index) {
			AsnSerializer.CheckTag(AsnTag.M, tag, constructed);
		}

		/// <summary>
		/// Index 0 is the key derivation function and index 1 is the encryption scheme. Any other
		/// field is ignored.
		/// </summary>
		IAsnSerializable IAsnSerializable.GetElementToParse(AsnTag tag, bool constructed, int index) {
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

		void IAsnSerializable.Decode(byte[] buffer, int offset, int count) {
		}

		void IAsnSerializable.ProcessElements() {
			if (keyDerivationFunc == null) {
throw new System.Security.Cryptography.CryptographicException("Key derivation algorithm not found in PBES2Parameters.");
			}
			if (encryptionScheme == null) {
throw new System.Security.Cryptography.CryptographicException("Key encryption algorithm not found in PBES2Parameters.");
			}
		}

		void IAsnSerializable.Encode(AsnEncodingContext writer) {
			AsnEncodingContext target = writer;
			target.EncodeValues(new IAsnSerializable[] { keyDerivationFunc, encryptionScheme });
		}
	}
}

/*
 * Holds the two algorithm identifiers of a PBES2 parameter sequence, with the key derivation
 * function first and the encryption scheme second. Parsing creates a fresh identifier for element
 * 0 and for element 1, and ProcessElements rejects the result if either is missing. Encoding
 * writes the pair in the same order.
 */
namespace Quatezo.Security.Cryptography.Pkcs {
	internal class Pbes2Parameters : IAsnSerializable /* AsnEncodedData */
	{
		private PkcsAlgorithmIdentifier /* AlgorithmIdentifier */ keyDerivationFunc;
		private PkcsAlgorithmIdentifier /* AlgorithmIdentifier */ encryptionScheme;

		public PkcsAlgorithmIdentifier KeyDerivationFunction {
			get { return keyDerivationFunc; }
		}

		public PkcsAlgorithmIdentifier EncryptionScheme {
			get { return encryptionScheme; }
		}

		public Pbes2Parameters() {
		}

		public Pbes2Parameters(PkcsAlgorithmIdentifier keyDerivation, PkcsAlgorithmIdentifier encryption) {
			keyDerivationFunc = keyDerivation;
			encryptionScheme = encryption;
		}

		void IAsnSerializable.Parse(AsnTag tag, bool constructed, int index) {
			AsnSerializer.CheckTag(AsnTag.Sequence, tag, constructed);
		}

		/// <summary>
		/// A fresh identifier per element means a parse never keeps values from an earlier one;
		/// indices beyond 1 return null.
		/// </summary>
		IAsnSerializable IAsnSerializable.GetElementToParse(AsnTag tag, bool constructed, int index) {
			switch (index) {
			case 0x00:
				keyDerivationFunc = new PkcsAlgorithmIdentifier();
				return keyDerivationFunc;
			case 0x01:
				encryptionScheme = new PkcsAlgorithmIdentifier();
				return encryptionScheme;
			}
			return null;
		}

		void IAsnSerializable.Decode(byte[] buffer, int offset, int count) {
		}

		/// <summary>
		/// Runs after parsing, so a sequence with fewer than two elements fails here instead of
		/// leaving a null field.
		/// </summary>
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

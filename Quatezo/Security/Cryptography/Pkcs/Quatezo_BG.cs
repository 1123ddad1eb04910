namespace Quatezo.Security.Cryptography.Pkcs {
	using System.Security;
	using Quatezo.Security.Certificates;

	internal class Quatezo_BG {
		/// <summary>
		/// Keys of types B and D pass through unchanged. Type C is decoded as a sequence and
		/// flattened.
		/// </summary>
		public static byte[] Quatezo_X8D(byte[] encoded, KeyAlgorithm algorithm) {
			Quatezo.Security.Cryptography.Pkcs.Quatezo_EH sequence;
			Quatezo.Security.Certificates.KeyAlgorithm keyType = algorithm;
			switch (keyType) {
				case KeyAlgorithm.B:
				case KeyAlgorithm.D:
					return encoded;
				case KeyAlgorithm.C:
					sequence = new Quatezo.Security.Cryptography.Pkcs.Quatezo_EH();
					AsnSerializer.Deserialize(sequence, encoded);
					return sequence.Quatezo_DCD();
				default:
					throw new System.Security.Cryptography.CryptographicException("Unsupported signature algorithm.");
			}
		}

		/// <summary>
		/// The inverse of Quatezo_X8D: type C raw bytes are wrapped back into an encoded sequence.
		/// </summary>
		public static byte[] Quatezo_TBD(byte[] raw, KeyAlgorithm algorithm) {
			Quatezo.Security.Cryptography.Pkcs.Quatezo_EH sequence;
			Quatezo.Security.Certificates.KeyAlgorithm keyType = algorithm;
			switch (keyType) {
				case KeyAlgorithm.B:
				case KeyAlgorithm.D:
					return raw;
				case KeyAlgorithm.C:
					sequence = new Quatezo.Security.Cryptography.Pkcs.Quatezo_EH(raw);
					return AsnEncodingContext.GetEncoded(sequence);
				default:
					throw new System.Security.Cryptography.CryptographicException("Unsupported signature algorithm.");
			}
		}
	}
}

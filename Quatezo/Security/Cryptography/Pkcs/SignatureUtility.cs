/*
 * Converts signature values between their encoded form and raw bytes by key algorithm. RSA and
 * GOST signatures pass through unchanged, and DSA signatures go through DsaSignatureValue in
 * either direction. Any other algorithm raises a CryptographicException.
 */
namespace Quatezo.Security.Cryptography.Pkcs {
	using System.Security;
	using Quatezo.Security.Certificates;

	internal class SignatureUtility {
		/// <summary>
		/// For DSA the encoded bytes are deserialized into a DsaSignatureValue and returned as its
		/// raw form. For RSA and GOST the same array comes back, not a copy.
		/// </summary>
		public static byte[] ParseSignature(byte[] encoded, KeyAlgorithm algorithm) {
			Quatezo.Security.Cryptography.Pkcs.DsaSignatureValue sequence;
			Quatezo.Security.Certificates.KeyAlgorithm keyType = algorithm;
			switch (keyType) {
				case KeyAlgorithm.Rsa:
				case KeyAlgorithm.Gost:
					return encoded;
				case KeyAlgorithm.Dsa:
					sequence = new Quatezo.Security.Cryptography.Pkcs.DsaSignatureValue();
					AsnSerializer.Deserialize(sequence, encoded);
					return sequence.ToRawSignature();
				default:
					throw new System.Security.Cryptography.CryptographicException("Unsupported signature algorithm.");
			}
		}

		/// <summary>
		/// The inverse of ParseSignature: type C raw bytes are wrapped back into an encoded sequence.
		/// </summary>
		public static byte[] FormatSignature(byte[] raw, KeyAlgorithm algorithm) {
			Quatezo.Security.Cryptography.Pkcs.DsaSignatureValue sequence;
			Quatezo.Security.Certificates.KeyAlgorithm keyType = algorithm;
			switch (keyType) {
				case KeyAlgorithm.Rsa:
				case KeyAlgorithm.Gost:
					return raw;
				case KeyAlgorithm.Dsa:
					sequence = new Quatezo.Security.Cryptography.Pkcs.DsaSignatureValue(raw);
					return AsnEncodingContext.GetEncoded(sequence);
				default:
					throw new System.Security.Cryptography.CryptographicException("Unsupported signature algorithm.");
			}
		}
	}
}

/*
 * Holds the public key and challenge decoded from the inner structure of an SPKAC, filled by the
 * ASN.1 serializer through the IAsnSerializable callbacks. Parse requires a constructed SEQUENCE,
 * and GetElementToParse creates the key info for tag 0 and the challenge for tag 1 and skips any
 * other tag. ProcessElements rejects the result if either field is absent, and Encode writes both
 * fields back in the same order.
 */
namespace Quatezo.Security.Certificates
{
	/// <summary>
	/// Represents public key with the challenge for SPKAC including public key info and challenge fields.
	/// </summary>
	internal class PublicKeyAndChallenge : IAsnSerializable
	{
		private SubjectPublicKeyInfo publicKeyInfo;
		private AsnCharacterString challenge;

		internal PublicKeyAndChallenge()
		{
		}

		/// <summary>
		/// Reads challenge with no null check, so use it only on an instance whose parse has passed
		/// ProcessElements.
		/// </summary>
		public string Challenge
		{
			get
			{
				return challenge.ToString();
			}
		}

		public System.Security.Cryptography.RSAParameters GetRsaParameters()
		{
			return publicKeyInfo.GetRsaParameters();
		}

		public SubjectPublicKeyInfo PublicKeyInfo
		{
			get
			{
				return publicKeyInfo;
			}
		}

		void IAsnSerializable.Parse(AsnTag tagClass, bool constructed, int tag)
		{
			AsnSerializer.CheckTag(AsnTag.Sequence, tagClass, constructed);
		}

		IAsnSerializable IAsnSerializable.GetElementToParse(AsnTag tagClass, bool constructed, int tag)
		{
			int selector = tag;
			switch (selector)
			{
				case 0:
					publicKeyInfo = new SubjectPublicKeyInfo();
					return publicKeyInfo;

				case 1:
					challenge = new AsnCharacterString();
					return challenge;

				default:
					return null;
			}
		}

		void IAsnSerializable.Decode(byte[] data, int offset, int count)
		{
		}

		void IAsnSerializable.ProcessElements()
		{
			if (publicKeyInfo == null)
			{
				throw new System.Security.Cryptography.CryptographicException("Public key info not found in public key and challenge.");
			}
			if (challenge == null)
			{
				throw new System.Security.Cryptography.CryptographicException("Challenge not found in public key and challenge.");
			}
		}

		void IAsnSerializable.Encode(AsnEncodingContext writer)
		{
			writer.EncodeValues(publicKeyInfo, challenge);
		}

	}
}

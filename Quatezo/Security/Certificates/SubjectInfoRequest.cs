/*
 * Decodes a request that carries a version, a subject, a public key and an optional set of
 * attributes, using the same IAsnSerializable callbacks as the other ASN.1 types here.
 * GetElementToParse creates each field by tag. ProcessElements insists on the first three fields
 * and then checks the key. Encode writes all four fields back, with the attributes inside their
 * implicit tagged wrapper.
 */
using System;
using Quatezo.Security.Cms;

namespace Quatezo.Security.Certificates
{
	/// <summary>
	/// Represents Subject Info Request.
	/// </summary>
	internal class SubjectInfoRequest : IAsnSerializable
	{
		private AsnInteger version;
		private AlgorithmIdentifier subject;
		private SubjectPublicKeyInfo publicKeyInfo;
		/// <summary>
		/// Created up front, so when the input has no attributes this stays an empty set and
		/// Attributes never returns null. Encode still writes it.
		/// </summary>
		private SetOfSignerAttributes attributes = new SetOfSignerAttributes();

		internal SubjectInfoRequest()
		{
		}

		public DistinguishedName Subject
		{
			get
			{
				return subject.Algorithm;
			}
		}

		public SetOfSignerAttributes Attributes
		{
			get
			{
				return attributes;
			}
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
					version = new AsnInteger();
					return version;

				case 1:
					subject = new AlgorithmIdentifier();
					return subject;

				case 2:
					publicKeyInfo = new SubjectPublicKeyInfo();
					return publicKeyInfo;

				// Tag 65536 routes the attributes through an AsnImplicitTaggedValue wrapper with 0 and
				// AsnTag.SetOf. The encoder builds the same wrapper, so decoding and encoding
				// match.
				case 65536:
					return new AsnImplicitTaggedValue(attributes, 0, AsnTag.SetOf);

				default:
					return null;
			}
		}

		void IAsnSerializable.Decode(byte[] data, int offset, int count)
		{
		}

		void IAsnSerializable.ProcessElements()
		{
			if (version == null)
			{
				throw new System.Security.Cryptography.CryptographicException("Version not found in public key and challenge.");
			}
			if (subject == null)
			{
				throw new System.Security.Cryptography.CryptographicException("Subject not found in public key and challenge.");
			}
			if (publicKeyInfo == null)
			{
				throw new System.Security.Cryptography.CryptographicException("Public key info not found in public key and challenge.");
			}

			// Runs only after the presence checks, so CheckKey is never reached with a missing
			// key.
			publicKeyInfo.CheckKey();
		}

		void IAsnSerializable.Encode(AsnEncodingContext writer)
		{
			writer.EncodeValues(version, subject, publicKeyInfo, new AsnImplicitTaggedValue(attributes, 0, AsnTag.SetOf));
		}
	}
}

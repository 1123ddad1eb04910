using System;
using Quatezo.Security.Cms;

namespace Quatezo.Security.Certificates
{
	/// <summary>
	/// Represents Subject Info Request.
	/// </summary>
	internal class SubjectInfoRequest : Quatezo_GB
	{
		private Quatezo_NB version;
		private AlgorithmIdentifier subject;
		private Quatezo_JG publicKeyInfo;
		/// <summary>
		/// Attributes start empty, so a request without them still exposes an empty collection
		/// rather than null.
		/// </summary>
		private SetOfSignerAttributes attributes = new SetOfSignerAttributes();

		internal SubjectInfoRequest()
		{
		}

		public Quatezo_OE Subject
		{
			get
			{
				return subject.Quatezo_J1C;
			}
		}

		public SetOfSignerAttributes Attributes
		{
			get
			{
				return attributes;
			}
		}

		public Quatezo_JG PublicKeyInfo
		{
			get
			{
				return publicKeyInfo;
			}
		}

		public Quatezo_OE Quatezo_A4D => Subject;

		public Quatezo_JG Quatezo_C4D => PublicKeyInfo;

		public SetOfSignerAttributes Quatezo_C6D => Attributes;

		void Quatezo_GB.Quatezo_CTC(Quatezo_FB tagClass, bool constructed, int tag)
		{
			Quatezo_JB.Quatezo_B1C(Quatezo_FB.M, tagClass, constructed);
		}

		Quatezo_GB Quatezo_GB.Quatezo_C1C(Quatezo_FB tagClass, bool constructed, int tag)
		{
			int selector = tag;
			switch (selector)
			{
				case 0:
					version = new Quatezo_NB();
					return version;

				case 1:
					subject = new AlgorithmIdentifier();
					return subject;

				case 2:
					publicKeyInfo = new Quatezo_JG();
					return publicKeyInfo;

				// Tag 65536 routes the attributes through an Quatezo_BB wrapper with 0 and
				// Quatezo_FB.L. The encoder builds the same wrapper, so decoding and encoding
				// match.
				case 65536:
					return new Quatezo_BB(attributes, 0, Quatezo_FB.L);

				default:
					return null;
			}
		}

		void Quatezo_GB.Quatezo_D1C(byte[] data, int offset, int count)
		{
		}

		void Quatezo_GB.Quatezo_I2B()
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

			// Called only after version, subject and public key info are all confirmed present.
			publicKeyInfo.Quatezo_N5C();
		}

		void Quatezo_GB.Quatezo_E1C(Quatezo_LB writer)
		{
			writer.Quatezo_P2C(version, subject, publicKeyInfo, new Quatezo_BB(attributes, 0, Quatezo_FB.L));
		}
	}
}

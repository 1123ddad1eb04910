/*
 * Holds the certificates and CRLs sent along with an enveloped message. It is parsed and encoded
 * as a SEQUENCE in which each collection is an implicitly tagged SET OF, with tag 0 for
 * certificates and tag 1 for CRLs. Encoding writes only non-empty collections, and parsing fills
 * the existing collections in place.
 */
namespace Quatezo.Security.Cryptography.Pkcs {
	using System;
	using Quatezo.Security.Certificates;

	internal class /* OriginatorInfo */ OriginatorInfo : IAsnSerializable /* AsnEncodedData */
	{
		public CertificateCollection Certificates {
			get { return certificates; }
		}
		
		private CertificateCollection certificates = new CertificateCollection();

		// CRLs
		public RevocationListCollection Crls {
			get { return crls; }
		}
		private RevocationListCollection crls = new RevocationListCollection();

		/// <summary>
		/// Empty when there are no certificates and the CRL collection is null or has no entries.
		/// EnvelopedData leaves empty originator info out of its encoding.
		/// </summary>
		public bool IsEmpty {
			get {
				if (certificates.Count > 0) {
					return false;
				}
				return crls == null || crls.Count == 0;
			}
		}

		void IAsnSerializable.Parse(AsnTag tag, bool constructed, int index) {
			AsnSerializer.CheckTag(AsnTag.Sequence, tag, constructed);
		}

		/// <summary>
		/// Both indices return wrappers around the existing collections, so parsed items are added
		/// to them and no new collection is created.
		/// </summary>
		IAsnSerializable IAsnSerializable.GetElementToParse(AsnTag tag, bool constructed, int index) {
			switch (index) {
			case 0x10000:
				return new AsnImplicitTaggedValue(certificates, 0, AsnTag.SetOf);
			case 0x10001:
				return new AsnImplicitTaggedValue(crls, 1, AsnTag.SetOf);
			}
			return null;
		}

		void IAsnSerializable.Decode(Byte[] buffer, Int32 offset, Int32 count) {
		}
		
		void IAsnSerializable.ProcessElements() {
		}

		void IAsnSerializable.Encode(AsnEncodingContext writer) {
			System.Collections.ArrayList elements = new System.Collections.ArrayList();

			if (certificates != null && certificates.Count > 0) {
				elements.Add(new AsnImplicitTaggedValue(certificates, 0, AsnTag.SetOf));
			}

			if (crls != null && crls.Count > 0) {
				elements.Add(new AsnImplicitTaggedValue(crls, 1, AsnTag.SetOf));
			}

			writer.EncodeValues(AsnTag.Sequence, elements);
		}
	}
}

/*
 * Decodes one certificate extension through the IAsnSerializable callbacks and encodes it back.
 * The serializer asks GetElementToParse for a holder of each child. ProcessElements then requires
 * an identifier and a value, and Encode writes the fields back in the same order.
 */
namespace Quatezo.Security.Certificates
{
	using System.Security.Cryptography;

	/// <summary>
	/// Certificate extension: {extnID, critical DEFAULT FALSE, extnValue}.
	/// </summary>
	internal class CertificateExtension : IAsnSerializable
	{
		private AsnObjectIdentifier oid;
		/// <summary>
		/// Kept raw so the critical flag is re-encoded byte for byte as read. It is null when the
		/// field was omitted.
		/// </summary>
		private AsnRawElement critical;
		private AsnOctetString value;

		internal CertificateExtension()
		{
		}

		public string Oid
		{
			get { return oid.Oid.Value; }
		}

		/// <summary>
		/// The DER encoding that extnValue holds.
		/// </summary>
		public byte[] Value
		{
			get { return value.Value; }
		}

		void IAsnSerializable.Parse(AsnTag tag, bool constructed, int index)
		{
			AsnSerializer.CheckTag(AsnTag.Sequence, tag, constructed);
		}

		IAsnSerializable IAsnSerializable.GetElementToParse(AsnTag tag, bool constructed, int index)
		{
			// The first child is always taken as the identifier. After that, the Boolean and the
			// OCTET STRING are recognised by tag, and anything else is skipped.
			if (index == 0)
			{
				oid = new AsnObjectIdentifier();
				return oid;
			}
			if (tag == AsnTag.Boolean)
			{
				critical = new AsnRawElement();
				return critical;
			}
			if (tag == AsnTag.OctetString)
			{
				value = new AsnOctetString();
				return value;
			}
			return null;
		}

		void IAsnSerializable.Decode(byte[] data, int offset, int count)
		{
		}

		void IAsnSerializable.ProcessElements()
		{
			if (oid == null || value == null)
			{
				throw new CryptographicException("Certificate extension does not contain an identifier and a value.");
			}
		}

		void IAsnSerializable.Encode(AsnEncodingContext writer)
		{
			// With no critical flag read, it is left out, matching the DEFAULT FALSE encoding.
			if (critical == null)
			{
				writer.EncodeValues(oid, value);
			}
			else
			{
				writer.EncodeValues(oid, critical, value);
			}
		}
	}
}

namespace Quatezo.Security.Cryptography.Pkcs
{
	using System;
	using System.Security.Cryptography;

	/// <summary>
	/// DSA signature value: SEQUENCE {r INTEGER, s INTEGER}, and its raw form r || s.
	/// </summary>
	internal class DsaSignatureValue : IAsnSerializable
	{
		private AsnInteger r;
		private AsnInteger s;

		public DsaSignatureValue()
		{
		}

		/// <summary>
		/// From r || s, two big-endian halves of equal length.
		/// </summary>
		public DsaSignatureValue(byte[] raw)
		{
			if (raw == null || raw.Length == 0 || raw.Length % 2 != 0)
			{
				throw new CryptographicException("Invalid DSA signature.");
			}
			int half = raw.Length / 2;
			r = new AsnInteger(Signed(raw, 0, half));
			s = new AsnInteger(Signed(raw, half, half));
		}

		/// <summary>
		/// r || s, each half 20 bytes long or, for larger values, as long as the larger of them.
		/// </summary>
		public byte[] ToRawSignature()
		{
			byte[] first = Magnitude(r.Value);
			byte[] second = Magnitude(s.Value);
			int half = Math.Max(20, Math.Max(first.Length, second.Length));
			byte[] raw = new byte[2 * half];
			first.CopyTo(raw, half - first.Length);
			second.CopyTo(raw, raw.Length - second.Length);
			return raw;
		}

		private static byte[] Signed(byte[] raw, int offset, int count)
		{
			byte[] value = new byte[count + 1];
			Array.Copy(raw, offset, value, 1, count);
			return value;
		}

		private static byte[] Magnitude(byte[] value)
		{
			int start = 0;
			while (start < value.Length - 1 && value[start] == 0)
			{
				start++;
			}
			byte[] magnitude = new byte[value.Length - start];
			Array.Copy(value, start, magnitude, 0, magnitude.Length);
			return magnitude;
		}

		void IAsnSerializable.Parse(AsnTag tag, bool constructed, int index)
		{
			AsnSerializer.CheckTag(AsnTag.Sequence, tag, constructed);
		}

		IAsnSerializable IAsnSerializable.GetElementToParse(AsnTag tag, bool constructed, int index)
		{
			switch (index)
			{
				case 0:
					r = new AsnInteger();
					return r;
				case 1:
					s = new AsnInteger();
					return s;
				default:
					return null;
			}
		}

		void IAsnSerializable.Decode(byte[] data, int offset, int count)
		{
		}

		void IAsnSerializable.ProcessElements()
		{
			if (r == null || s == null)
			{
				throw new CryptographicException("Invalid DSA signature.");
			}
		}

		void IAsnSerializable.Encode(AsnEncodingContext writer)
		{
			writer.EncodeValues(r, s);
		}
	}
}

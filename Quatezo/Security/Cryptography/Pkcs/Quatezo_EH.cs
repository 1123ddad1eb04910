namespace Quatezo.Security.Cryptography.Pkcs
{
	using System;
	using System.Security.Cryptography;

	/// <summary>
	/// DSA signature value: SEQUENCE {r INTEGER, s INTEGER}, and its raw form r || s.
	/// </summary>
	internal class Quatezo_EH : Quatezo_GB
	{
		private Quatezo_NB r;
		private Quatezo_NB s;

		public Quatezo_EH()
		{
		}

		/// <summary>
		/// From r || s, two big-endian halves of equal length.
		/// </summary>
		public Quatezo_EH(byte[] raw)
		{
			if (raw == null || raw.Length == 0 || raw.Length % 2 != 0)
			{
				throw new CryptographicException("Invalid DSA signature.");
			}
			int half = raw.Length / 2;
			r = new Quatezo_NB(Signed(raw, 0, half));
			s = new Quatezo_NB(Signed(raw, half, half));
		}

		/// <summary>
		/// r || s, each half 20 bytes long or, for larger values, as long as the larger of them.
		/// </summary>
		public byte[] Quatezo_DCD()
		{
			byte[] first = Magnitude(r.Quatezo_J1C);
			byte[] second = Magnitude(s.Quatezo_J1C);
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

		void Quatezo_GB.Quatezo_CTC(Quatezo_FB tag, bool constructed, int index)
		{
			Quatezo_JB.Quatezo_B1C(Quatezo_FB.M, tag, constructed);
		}

		Quatezo_GB Quatezo_GB.Quatezo_C1C(Quatezo_FB tag, bool constructed, int index)
		{
			switch (index)
			{
				case 0:
					r = new Quatezo_NB();
					return r;
				case 1:
					s = new Quatezo_NB();
					return s;
				default:
					return null;
			}
		}

		void Quatezo_GB.Quatezo_D1C(byte[] data, int offset, int count)
		{
		}

		void Quatezo_GB.Quatezo_I2B()
		{
			if (r == null || s == null)
			{
				throw new CryptographicException("Invalid DSA signature.");
			}
		}

		void Quatezo_GB.Quatezo_E1C(Quatezo_LB writer)
		{
			writer.Quatezo_P2C(r, s);
		}
	}
}

using System.Security.Cryptography;

/// <summary>
/// INTEGER, kept as its big-endian two's complement contents.
/// </summary>
internal class Quatezo_NB : Quatezo_GB
{
	private byte[] value;

	public Quatezo_NB()
	{
	}

	/// <summary>
	/// The shortest two's complement form: 127 is 7F, 128 is 00 80, -1 is FF.
	/// </summary>
	public Quatezo_NB(int number)
	{
		byte[] bytes = { (byte)(number >> 24), (byte)(number >> 16), (byte)(number >> 8), (byte)number };
		int start = 0;
		while (start < 3 && ((bytes[start] == 0 && bytes[start + 1] < 0x80) || (bytes[start] == 0xFF && bytes[start + 1] >= 0x80)))
		{
			start++;
		}
		value = new byte[4 - start];
		System.Array.Copy(bytes, start, value, 0, value.Length);
	}

	/// <summary>
	/// The bytes are the contents as given (big-endian two's complement).
	/// </summary>
	public Quatezo_NB(byte[] bigEndian)
	{
		if (bigEndian == null)
		{
			throw new System.ArgumentNullException("bigEndian");
		}
		value = bigEndian.Length == 0 ? new byte[1] : (byte[])bigEndian.Clone();
	}

	public byte[] Quatezo_J1C
	{
		get { return value; }
	}

	public int Quatezo_Z2C()
	{
		int start = 0;
		while (start < value.Length - 1 && ((value[start] == 0 && value[start + 1] < 0x80) || (value[start] == 0xFF && value[start + 1] >= 0x80)))
		{
			start++;
		}
		if (value.Length - start > 4)
		{
			throw new CryptographicException("INTEGER value too large.");
		}
		int number = (value[start] & 0x80) != 0 ? -1 : 0;
		for (int i = start; i < value.Length; i++)
		{
			number = (number << 8) | value[i];
		}
		return number;
	}

	/// <summary>
	/// True when both arrays hold the same bytes, or both are null.
	/// </summary>
	public static bool Quatezo_E3C(byte[] first, byte[] second)
	{
		if (first == null || second == null)
		{
			return first == second;
		}
		if (first.Length != second.Length)
		{
			return false;
		}
		for (int i = 0; i < first.Length; i++)
		{
			if (first[i] != second[i])
			{
				return false;
			}
		}
		return true;
	}

	void Quatezo_GB.Quatezo_CTC(Quatezo_FB tag, bool constructed, int index)
	{
		Quatezo_JB.Quatezo_B1C(Quatezo_FB.C, tag, constructed);
	}

	Quatezo_GB Quatezo_GB.Quatezo_C1C(Quatezo_FB tag, bool constructed, int index)
	{
		return null;
	}

	void Quatezo_GB.Quatezo_D1C(byte[] data, int offset, int count)
	{
		if (count == 0)
		{
			throw new CryptographicException("Empty INTEGER.");
		}
		value = new byte[count];
		System.Array.Copy(data, offset, value, 0, count);
	}

	void Quatezo_GB.Quatezo_I2B()
	{
	}

	void Quatezo_GB.Quatezo_E1C(Quatezo_LB writer)
	{
		writer.WritePrimitive(Quatezo_FB.C, value);
	}
}

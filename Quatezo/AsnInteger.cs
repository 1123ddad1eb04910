using System.Security.Cryptography;

/// <summary>
/// INTEGER, kept as its big-endian two's complement contents.
/// </summary>
internal class AsnInteger : IAsnSerializable
{
	private byte[] value;

	public AsnInteger()
	{
	}

	/// <summary>
	/// The shortest two's complement form: 127 is 7F, 128 is 00 80, -1 is FF.
	/// </summary>
	public AsnInteger(int number)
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
	public AsnInteger(byte[] bigEndian)
	{
		if (bigEndian == null)
		{
			throw new System.ArgumentNullException("bigEndian");
		}
		value = bigEndian.Length == 0 ? new byte[1] : (byte[])bigEndian.Clone();
	}

	public byte[] Value
	{
		get { return value; }
	}

	public int ToInt32()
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
	public static bool AreEqual(byte[] first, byte[] second)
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

	void IAsnSerializable.Parse(AsnTag tag, bool constructed, int index)
	{
		AsnSerializer.CheckTag(AsnTag.Integer, tag, constructed);
	}

	IAsnSerializable IAsnSerializable.GetElementToParse(AsnTag tag, bool constructed, int index)
	{
		return null;
	}

	void IAsnSerializable.Decode(byte[] data, int offset, int count)
	{
		if (count == 0)
		{
			throw new CryptographicException("Empty INTEGER.");
		}
		value = new byte[count];
		System.Array.Copy(data, offset, value, 0, count);
	}

	void IAsnSerializable.ProcessElements()
	{
	}

	void IAsnSerializable.Encode(AsnEncodingContext writer)
	{
		writer.WritePrimitive(AsnTag.Integer, value);
	}
}

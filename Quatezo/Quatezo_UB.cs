using System.Security.Cryptography;

/// <summary>
/// BIT STRING: the bits as bytes, and how many bits of the last byte are unused.
/// </summary>
internal class Quatezo_UB : Quatezo_GB
{
	private byte[] bits;
	private int unusedBits;

	public Quatezo_UB()
	{
	}

	public Quatezo_UB(byte[] bits, int unusedBits)
	{
		if (bits == null)
		{
			throw new System.ArgumentNullException("bits");
		}
		if (unusedBits < 0 || unusedBits > 7 || (bits.Length == 0 && unusedBits != 0))
		{
			throw new System.ArgumentOutOfRangeException("unusedBits");
		}
		this.bits = bits;
		this.unusedBits = unusedBits;
	}

	public byte[] Quatezo_J1C
	{
		get { return bits; }
	}

	void Quatezo_GB.Quatezo_CTC(Quatezo_FB tag, bool constructed, int index)
	{
		Quatezo_JB.Quatezo_B1C(Quatezo_FB.E, tag, constructed);
	}

	Quatezo_GB Quatezo_GB.Quatezo_C1C(Quatezo_FB tag, bool constructed, int index)
	{
		return null;
	}

	void Quatezo_GB.Quatezo_D1C(byte[] data, int offset, int count)
	{
		if (count == 0 || data[offset] > 7)
		{
			throw new CryptographicException("Invalid BIT STRING encoding.");
		}
		unusedBits = data[offset];
		bits = new byte[count - 1];
		System.Array.Copy(data, offset + 1, bits, 0, count - 1);
	}

	void Quatezo_GB.Quatezo_I2B()
	{
	}

	void Quatezo_GB.Quatezo_E1C(Quatezo_LB writer)
	{
		byte[] contents = new byte[bits.Length + 1];
		contents[0] = (byte)unusedBits;
		bits.CopyTo(contents, 1);
		writer.WritePrimitive(Quatezo_FB.E, contents);
	}
}

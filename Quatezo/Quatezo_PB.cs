using System.Security.Cryptography;
using System.Text;

/// <summary>
/// A character string of any kind (UTF8String, PrintableString, IA5String, BMPString ...).
/// </summary>
internal class Quatezo_PB : Quatezo_GB
{
	private Quatezo_FB kind;
	private byte[] contents;

	public Quatezo_PB()
	{
	}

	public Quatezo_PB(Quatezo_FB kind, byte[] contents)
	{
		if (contents == null)
		{
			throw new System.ArgumentNullException("contents");
		}
		this.kind = kind;
		this.contents = contents;
	}

	/// <summary>
	/// Decodes a string element (a DirectoryString, for example) from its whole encoding.
	/// </summary>
	public static Quatezo_PB Quatezo_A3C(byte[] encoded)
	{
		Quatezo_PB value = new Quatezo_PB();
		Quatezo_JB.Quatezo_A2C(value, encoded);
		return value;
	}

	public string Quatezo_K3C
	{
		get
		{
			if (contents == null)
			{
				return null;
			}
			switch (kind)
			{
				case Quatezo_FB.I:
					return Encoding.UTF8.GetString(contents);
				case Quatezo_FB.N:
					return Encoding.BigEndianUnicode.GetString(contents);
				case Quatezo_FB.O:
					return new UTF32Encoding(true, false).GetString(contents);
				default:
					// T61 and the ASCII kinds: one character a byte.
					return Encoding.GetEncoding(28591).GetString(contents);
			}
		}
	}

	public override string ToString()
	{
		return Quatezo_K3C;
	}

	void Quatezo_GB.Quatezo_CTC(Quatezo_FB tag, bool constructed, int index)
	{
		int number = (int)tag;
		if (number < 12 || number > 30 || (number >= 13 && number < 18))
		{
			throw new CryptographicException(string.Format("Unexpected ASN.1 element: a string expected, tag {0} found.", number));
		}
		kind = tag;
	}

	Quatezo_GB Quatezo_GB.Quatezo_C1C(Quatezo_FB tag, bool constructed, int index)
	{
		return null;
	}

	void Quatezo_GB.Quatezo_D1C(byte[] data, int offset, int count)
	{
		contents = new byte[count];
		System.Array.Copy(data, offset, contents, 0, count);
	}

	void Quatezo_GB.Quatezo_I2B()
	{
	}

	void Quatezo_GB.Quatezo_E1C(Quatezo_LB writer)
	{
		writer.WritePrimitive(kind, contents);
	}
}

using System.IO;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// OBJECT IDENTIFIER. Arcs may be of any size.
/// </summary>
internal class Quatezo_RG : Quatezo_GB
{
	private Quatezo_GE oid;

	public Quatezo_RG()
	{
	}

	public Quatezo_RG(string oid)
		: this(new Quatezo_GE(oid))
	{
	}

	public Quatezo_RG(Quatezo_GE oid)
	{
		if (oid == null)
		{
			throw new System.ArgumentNullException("oid");
		}
		this.oid = oid;
	}

	public Quatezo_GE Quatezo_U4C
	{
		get { return oid; }
	}

	void Quatezo_GB.Quatezo_CTC(Quatezo_FB tag, bool constructed, int index)
	{
		Quatezo_JB.Quatezo_B1C(Quatezo_FB.G, tag, constructed);
	}

	Quatezo_GB Quatezo_GB.Quatezo_C1C(Quatezo_FB tag, bool constructed, int index)
	{
		return null;
	}

	/// <summary>
	/// Each arc is base 128, high bit set on all but its last octet; the first octets hold
	/// 40 * first arc + second arc.
	/// </summary>
	void Quatezo_GB.Quatezo_D1C(byte[] data, int offset, int count)
	{
		if (count == 0 || (data[offset + count - 1] & 0x80) != 0)
		{
			throw new CryptographicException("Invalid object identifier encoding.");
		}
		StringBuilder text = new StringBuilder();
		BigInteger arc = BigInteger.Zero;
		bool first = true;
		for (int i = offset; i < offset + count; i++)
		{
			arc = (arc << 7) | (data[i] & 0x7F);
			if ((data[i] & 0x80) != 0)
			{
				continue;
			}
			if (first)
			{
				int top = arc < 80 ? (int)(arc / 40) : 2;
				text.Append(top).Append('.').Append(arc - 40 * top);
				first = false;
			}
			else
			{
				text.Append('.').Append(arc);
			}
			arc = BigInteger.Zero;
		}
		oid = new Quatezo_GE(text.ToString());
	}

	void Quatezo_GB.Quatezo_I2B()
	{
	}

	void Quatezo_GB.Quatezo_E1C(Quatezo_LB writer)
	{
		string[] parts = oid.Quatezo_J1C.Split('.');
		BigInteger[] arcs = new BigInteger[parts.Length];
		for (int i = 0; i < parts.Length; i++)
		{
			if (parts[i].Length == 0 || !BigInteger.TryParse(parts[i], System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out arcs[i]))
			{
				throw new CryptographicException("Invalid object identifier: " + oid.Quatezo_J1C);
			}
		}
		if (arcs.Length < 2 || arcs[0] > 2 || (arcs[0] < 2 && arcs[1] >= 40))
		{
			throw new CryptographicException("Invalid object identifier: " + oid.Quatezo_J1C);
		}
		MemoryStream contents = new MemoryStream();
		WriteArc(contents, arcs[0] * 40 + arcs[1]);
		for (int i = 2; i < arcs.Length; i++)
		{
			WriteArc(contents, arcs[i]);
		}
		writer.WritePrimitive(Quatezo_FB.G, contents.ToArray());
	}

	private static void WriteArc(MemoryStream contents, BigInteger arc)
	{
		int count = 1;
		for (BigInteger rest = arc >> 7; rest > 0; rest >>= 7)
		{
			count++;
		}
		for (int i = count - 1; i >= 0; i--)
		{
			int group = (int)((arc >> (7 * i)) & 0x7F);
			contents.WriteByte((byte)(i > 0 ? group | 0x80 : group));
		}
	}
}

/*
 * Converts an OBJECT IDENTIFIER between its dotted text, held in a PkcsObjectIdentifier, and its
 * DER contents. Decode rebuilds the dotted form arc by arc in BigInteger, so no arc overflows.
 * Encode splits the text, checks every arc, and writes each one through WriteArc as base-128
 * groups.
 */
using System.IO;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// OBJECT IDENTIFIER. Arcs may be of any size.
/// </summary>
internal class AsnObjectIdentifier : IAsnSerializable
{
	private PkcsObjectIdentifier oid;

	public AsnObjectIdentifier()
	{
	}

	public AsnObjectIdentifier(string oid)
		: this(new PkcsObjectIdentifier(oid))
	{
	}

	public AsnObjectIdentifier(PkcsObjectIdentifier oid)
	{
		if (oid == null)
		{
			throw new System.ArgumentNullException("oid");
		}
		this.oid = oid;
	}

	public PkcsObjectIdentifier Oid
	{
		get { return oid; }
	}

	void IAsnSerializable.Parse(AsnTag tag, bool constructed, int index)
	{
		AsnSerializer.CheckTag(AsnTag.ObjectIdentifier, tag, constructed);
	}

	IAsnSerializable IAsnSerializable.GetElementToParse(AsnTag tag, bool constructed, int index)
	{
		return null;
	}

	/// <summary>
	/// Each arc is base 128, high bit set on all but its last octet; the first octets hold
	/// 40 * first arc + second arc.
	/// </summary>
	void IAsnSerializable.Decode(byte[] data, int offset, int count)
	{
		// The last octet must end an arc; a set high bit there would leave the final arc
		// incomplete.
		if (count == 0 || (data[offset + count - 1] & 0x80) != 0)
		{
			throw new CryptographicException("Invalid object identifier encoding.");
		}
		StringBuilder text = new StringBuilder();
		BigInteger arc = BigInteger.Zero;
		bool first = true;
		for (int i = offset; i < offset + count; i++)
		{
			// Each octet adds seven bits to the arc being built.
			arc = (arc << 7) | (data[i] & 0x7F);
			if ((data[i] & 0x80) != 0)
			{
				continue;
			}
			if (first)
			{
				// The first subidentifier below 80 holds a first arc of 0 or 1; otherwise the
				// first arc is 2 and the rest goes to the second arc. For example, 2A (42) gives
				// 1.2, and 88 37 gives (8 << 7) + 55 = 1079, that is 2.999.
				int top = arc < 80 ? (int)(arc / 40) : 2;
				text.Append(top).Append('.').Append(arc - 40 * top);
				first = false;
			}
			else
			{
				text.Append('.').Append(arc);
			}
			// Reset so the next octet starts a new arc.
			arc = BigInteger.Zero;
		}
		oid = new PkcsObjectIdentifier(text.ToString());
	}

	void IAsnSerializable.ProcessElements()
	{
	}

	void IAsnSerializable.Encode(AsnEncodingContext writer)
	{
		string[] parts = oid.Value.Split('.');
		BigInteger[] arcs = new BigInteger[parts.Length];
		for (int i = 0; i < parts.Length; i++)
		{
			// NumberStyles.None rejects signs and spaces, and an empty part such as the middle of
			// "1..2" is rejected as well.
			if (parts[i].Length == 0 || !BigInteger.TryParse(parts[i], System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out arcs[i]))
			{
				throw new CryptographicException("Invalid object identifier: " + oid.Value);
			}
		}
		// At least two arcs, a first arc no greater than 2, and a second arc below 40 when the
		// first is 0 or 1. This keeps 40 * first + second decodable back to the same pair.
		if (arcs.Length < 2 || arcs[0] > 2 || (arcs[0] < 2 && arcs[1] >= 40))
		{
			throw new CryptographicException("Invalid object identifier: " + oid.Value);
		}
		MemoryStream contents = new MemoryStream();
		WriteArc(contents, arcs[0] * 40 + arcs[1]);
		for (int i = 2; i < arcs.Length; i++)
		{
			WriteArc(contents, arcs[i]);
		}
		writer.WritePrimitive(AsnTag.ObjectIdentifier, contents.ToArray());
	}

	private static void WriteArc(MemoryStream contents, BigInteger arc)
	{
		// Counts the seven-bit groups; 0 still takes one octet, and 1079 takes two.
		int count = 1;
		for (BigInteger rest = arc >> 7; rest > 0; rest >>= 7)
		{
			count++;
		}
		for (int i = count - 1; i >= 0; i--)
		{
			int group = (int)((arc >> (7 * i)) & 0x7F);
			// The high bit marks every group but the last, so 1079 is written as 88 37.
			contents.WriteByte((byte)(i > 0 ? group | 0x80 : group));
		}
	}
}

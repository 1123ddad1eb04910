/*
 * Holds a BIT STRING value for the ASN.1 serializer: Parse checks the tag, Decode splits the
 * contents into a leading unused-bit count and the bit bytes, and Encode writes that same layout
 * back.
 */
using System.Security.Cryptography;

/// <summary>
/// BIT STRING: the bits as bytes, and how many bits of the last byte are unused.
/// </summary>
internal class AsnBitString : IAsnSerializable
{
	private byte[] bits;
	private int unusedBits;

	public AsnBitString()
	{
	}

	public AsnBitString(byte[] bits, int unusedBits)
	{
		if (bits == null)
		{
			throw new System.ArgumentNullException("bits");
		}
		// The unused-bit count is 0 to 7, and an empty bit string may have none unused.
		if (unusedBits < 0 || unusedBits > 7 || (bits.Length == 0 && unusedBits != 0))
		{
			throw new System.ArgumentOutOfRangeException("unusedBits");
		}
		// The array itself is kept, not a copy, so later changes to the caller's array change what
		// Encode writes.
		this.bits = bits;
		this.unusedBits = unusedBits;
	}

	/// <summary>
	/// Only the bytes are returned; the unused-bit count is not exposed.
	/// </summary>
	public byte[] Value
	{
		get { return bits; }
	}

	void IAsnSerializable.Parse(AsnTag tag, bool constructed, int index)
	{
		AsnSerializer.CheckTag(AsnTag.BitString, tag, constructed);
	}

	IAsnSerializable IAsnSerializable.GetElementToParse(AsnTag tag, bool constructed, int index)
	{
		return null;
	}

	void IAsnSerializable.Decode(byte[] data, int offset, int count)
	{
		// The first content octet is the unused-bit count. For example, contents 02 A4 give
		// unusedBits 2 and bits { A4 }.
		if (count == 0 || data[offset] > 7)
		{
			throw new CryptographicException("Invalid BIT STRING encoding.");
		}
		unusedBits = data[offset];
		bits = new byte[count - 1];
		System.Array.Copy(data, offset + 1, bits, 0, count - 1);
	}

	void IAsnSerializable.ProcessElements()
	{
	}

	void IAsnSerializable.Encode(AsnEncodingContext writer)
	{
		byte[] contents = new byte[bits.Length + 1];
		contents[0] = (byte)unusedBits;
		bits.CopyTo(contents, 1);
		writer.WritePrimitive(AsnTag.BitString, contents);
	}
}

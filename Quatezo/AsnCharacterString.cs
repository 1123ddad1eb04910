/*
 * Holds any ASN.1 character string as its raw content bytes plus the tag that says which kind it
 * is. Parse records the tag, Decode copies the contents, and Value turns the bytes into text by
 * that kind. Encode writes the bytes back under the same tag unchanged.
 */
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// A character string of any kind (UTF8String, PrintableString, IA5String, BMPString ...).
/// </summary>
internal class AsnCharacterString : IAsnSerializable
{
	private AsnTag kind;
	private byte[] contents;

	public AsnCharacterString()
	{
	}

	public AsnCharacterString(AsnTag kind, byte[] contents)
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
	public static AsnCharacterString FromEncoded(byte[] encoded)
	{
		// The empty instance is filled by Deserialize, which calls Parse with the element's tag
		// and then Decode with its contents.
		AsnCharacterString value = new AsnCharacterString();
		AsnSerializer.Deserialize(value, encoded);
		return value;
	}

	public string Value
	{
		get
		{
			// Null when the empty constructor was used and nothing has been decoded yet.
			if (contents == null)
			{
				return null;
			}
			switch (kind)
			{
				case AsnTag.UTF8String:
					return Encoding.UTF8.GetString(contents);
				case AsnTag.BMPString:
					// BMPString holds two big-endian bytes per character.
					return Encoding.BigEndianUnicode.GetString(contents);
				case AsnTag.UniversalString:
					// UniversalString holds four big-endian bytes per character, read without a
					// byte order mark.
					return new UTF32Encoding(true, false).GetString(contents);
				default:
					// T61 and the ASCII kinds: one character a byte.
					return Encoding.GetEncoding(28591).GetString(contents);
			}
		}
	}

	public override string ToString()
	{
		return Value;
	}

	void IAsnSerializable.Parse(AsnTag tag, bool constructed, int index)
	{
		int number = (int)tag;
		// Accepts tag numbers 12 and 18 through 30. For example, a SEQUENCE (16) found where a
		// string is expected throws.
		if (number < 12 || number > 30 || (number >= 13 && number < 18))
		{
			throw new CryptographicException(string.Format("Unexpected ASN.1 element: a string expected, tag {0} found.", number));
		}
		// The tag is kept so that Value decodes the bytes and Encode writes them under the same
		// kind.
		kind = tag;
	}

	IAsnSerializable IAsnSerializable.GetElementToParse(AsnTag tag, bool constructed, int index)
	{
		return null;
	}

	void IAsnSerializable.Decode(byte[] data, int offset, int count)
	{
		contents = new byte[count];
		System.Array.Copy(data, offset, contents, 0, count);
	}

	void IAsnSerializable.ProcessElements()
	{
	}

	void IAsnSerializable.Encode(AsnEncodingContext writer)
	{
		writer.WritePrimitive(kind, contents);
	}
}

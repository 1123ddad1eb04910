using System.Security.Cryptography;

/// <summary>
/// An element inside explicit context tag [n].
/// </summary>
internal class AsnExplicitTaggedValue : IAsnSerializable
{
	private readonly IAsnSerializable inner;
	private readonly int tagNumber;
	private bool filled;

	public AsnExplicitTaggedValue(IAsnSerializable inner, int tagNumber)
	{
		this.inner = inner;
		this.tagNumber = tagNumber;
	}

	void IAsnSerializable.Parse(AsnTag tag, bool constructed, int index)
	{
		if (!constructed)
		{
			throw new CryptographicException("An explicit tag must be constructed.");
		}
	}

	/// <summary>
	/// The first element under the tag is the wrapped one; any other is skipped.
	/// </summary>
	IAsnSerializable IAsnSerializable.GetElementToParse(AsnTag tag, bool constructed, int index)
	{
		if (filled)
		{
			return null;
		}
		filled = true;
		return inner;
	}

	void IAsnSerializable.Decode(byte[] data, int offset, int count)
	{
	}

	void IAsnSerializable.ProcessElements()
	{
	}

	void IAsnSerializable.Encode(AsnEncodingContext writer)
	{
		writer.WriteExplicit(tagNumber, inner);
	}
}

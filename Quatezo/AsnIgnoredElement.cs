/// <summary>
/// An element that takes anything and keeps nothing: the choice of no known alternative.
/// </summary>
internal class AsnIgnoredElement : IAsnSerializable
{
	public static readonly IAsnSerializable Value = new AsnIgnoredElement();

	private AsnIgnoredElement()
	{
	}

	void IAsnSerializable.Parse(AsnTag tag, bool constructed, int index)
	{
	}

	IAsnSerializable IAsnSerializable.GetElementToParse(AsnTag tag, bool constructed, int index)
	{
		return null;
	}

	void IAsnSerializable.Decode(byte[] data, int offset, int count)
	{
	}

	void IAsnSerializable.ProcessElements()
	{
	}

	void IAsnSerializable.Encode(AsnEncodingContext writer)
	{
	}
}

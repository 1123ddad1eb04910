/// <summary>
/// An element under implicit context tag [n]: the tag replaces the element's own, whose kind is
/// given.
/// </summary>
internal class AsnImplicitTaggedValue : IAsnSerializable
{
	private readonly IAsnSerializable inner;
	private readonly int tagNumber;
	private readonly AsnTag kind;

	public AsnImplicitTaggedValue(IAsnSerializable inner, int tagNumber, AsnTag kind)
	{
		this.inner = inner;
		this.tagNumber = tagNumber;
		this.kind = kind;
	}

	public int TagNumber
	{
		get { return tagNumber; }
	}

	public IAsnSerializable InnerElement
	{
		get { return inner; }
	}

	/// <summary>
	/// The kind of the element under the tag.
	/// </summary>
	internal AsnTag Kind
	{
		get { return kind; }
	}

	void IAsnSerializable.Parse(AsnTag tag, bool constructed, int index)
	{
		inner.Parse(kind, constructed, index);
	}

	IAsnSerializable IAsnSerializable.GetElementToParse(AsnTag tag, bool constructed, int index)
	{
		return inner.GetElementToParse(tag, constructed, index);
	}

	void IAsnSerializable.Decode(byte[] data, int offset, int count)
	{
		inner.Decode(data, offset, count);
	}

	void IAsnSerializable.ProcessElements()
	{
		inner.ProcessElements();
	}

	void IAsnSerializable.Encode(AsnEncodingContext writer)
	{
		writer.WriteImplicit(tagNumber, inner);
	}
}

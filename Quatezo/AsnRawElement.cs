/// <summary>
/// A raw element (ANY): keeps its whole encoding, tag and length included.
/// </summary>
internal class AsnRawElement : IAsnSerializable
{
	/// <summary>
	/// The whole element, tag and length included, because AsnSerializer.Parse passes it from the
	/// tag on.
	/// </summary>
	private byte[] encoded;

	public AsnRawElement()
	{
	}

	public AsnRawElement(byte[] encoded)
	{
		this.encoded = encoded;
	}

	public byte[] Value
	{
		get { return encoded; }
	}

	public AsnRawElement Clone()
	{
		// A copy of the bytes, so the two elements do not share one array.
		return new AsnRawElement(encoded == null ? null : (byte[])encoded.Clone());
	}

	/// <summary>
	/// Accepts any tag; nothing is checked.
	/// </summary>
	void IAsnSerializable.Parse(AsnTag tag, bool constructed, int index)
	{
	}

	IAsnSerializable IAsnSerializable.GetElementToParse(AsnTag tag, bool constructed, int index)
	{
		return null;
	}

	void IAsnSerializable.Decode(byte[] data, int offset, int count)
	{
		encoded = new byte[count];
		System.Array.Copy(data, offset, encoded, 0, count);
	}

	public virtual void ProcessElements()
	{
	}

	void IAsnSerializable.Encode(AsnEncodingContext writer)
	{
		// Written as it is, without re-encoding.
		writer.WriteRaw(encoded);
	}
}

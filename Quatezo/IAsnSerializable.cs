/// <summary>
/// An ASN.1 element that the decoder (AsnSerializer) fills and the encoder (AsnEncodingContext) writes.
/// </summary>
/// <remarks>
/// The index handed to Parse and GetElementToParse is the element's place among the untagged
/// children of its parent (0, 1, 2 ...), or 0x10000 + n for a child under context tag [n].
/// </remarks>
internal interface IAsnSerializable
{
	/// <summary>
	/// The element starts: its tag kind and whether its encoding is constructed.
	/// </summary>
	void Parse(AsnTag tag, bool constructed, int index);

	/// <summary>
	/// Returns the element that takes the child with this tag and index, or null to skip it.
	/// </summary>
	IAsnSerializable GetElementToParse(AsnTag tag, bool constructed, int index);

	/// <summary>
	/// The contents of a primitive element (for AsnRawElement, the whole encoding).
	/// </summary>
	void Decode(byte[] data, int offset, int count);

	/// <summary>
	/// The element ends: all its children are read.
	/// </summary>
	void ProcessElements();

	/// <summary>
	/// Writes the whole element, tag and length included.
	/// </summary>
	void Encode(AsnEncodingContext writer);
}

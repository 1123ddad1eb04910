/// <summary>
/// An ASN.1 element that the decoder (Quatezo_JB) fills and the encoder (Quatezo_LB) writes.
/// </summary>
/// <remarks>
/// The index handed to Quatezo_CTC and Quatezo_C1C is the element's place among the untagged
/// children of its parent (0, 1, 2 ...), or 0x10000 + n for a child under context tag [n].
/// </remarks>
internal interface Quatezo_GB
{
	/// <summary>
	/// The element starts: its tag kind and whether its encoding is constructed.
	/// </summary>
	void Quatezo_CTC(Quatezo_FB tag, bool constructed, int index);

	/// <summary>
	/// Returns the element that takes the child with this tag and index, or null to skip it.
	/// </summary>
	Quatezo_GB Quatezo_C1C(Quatezo_FB tag, bool constructed, int index);

	/// <summary>
	/// The contents of a primitive element (for Quatezo_DB, the whole encoding).
	/// </summary>
	void Quatezo_D1C(byte[] data, int offset, int count);

	/// <summary>
	/// The element ends: all its children are read.
	/// </summary>
	void Quatezo_I2B();

	/// <summary>
	/// Writes the whole element, tag and length included.
	/// </summary>
	void Quatezo_E1C(Quatezo_LB writer);
}

/// <summary>
/// OCTET STRING.
/// </summary>
internal class AsnOctetString : IAsnSerializable
{
	private byte[] value;

	public AsnOctetString()
	{
	}

	/// <summary>
	/// With copy false the caller's array is kept, so changing it changes what Encode writes; a
	/// null value passes through in either case.
	/// </summary>
	public AsnOctetString(byte[] value, bool copy)
	{
		this.value = copy && value != null ? (byte[])value.Clone() : value;
	}

	public byte[] Value
	{
		get { return value; }
	}

	void IAsnSerializable.Parse(AsnTag tag, bool constructed, int index)
	{
		AsnSerializer.CheckTag(AsnTag.OctetString, tag, constructed);
	}

	IAsnSerializable IAsnSerializable.GetElementToParse(AsnTag tag, bool constructed, int index)
	{
		return null;
	}

	void IAsnSerializable.Decode(byte[] data, int offset, int count)
	{
		// For a constructed encoding, AsnSerializer passes the segments already joined into one
		// buffer.
		value = new byte[count];
		System.Array.Copy(data, offset, value, 0, count);
	}

	void IAsnSerializable.ProcessElements()
	{
	}

	void IAsnSerializable.Encode(AsnEncodingContext writer)
	{
		writer.WritePrimitive(AsnTag.OctetString, value);
	}
}

/// <summary>
/// GeneralizedTime, kept as its text.
/// </summary>
internal class AsnGeneralizedTime : IAsnSerializable
{
	/// <summary>
	/// The raw characters as read, neither parsed nor checked; null until Decode runs. Encode
	/// writes them back byte for byte.
	/// </summary>
	private byte[] text;

	public AsnGeneralizedTime()
	{
	}

	void IAsnSerializable.Parse(AsnTag tag, bool constructed, int index)
	{
		AsnSerializer.CheckTag(AsnTag.GeneralizedTime, tag, constructed);
	}

	IAsnSerializable IAsnSerializable.GetElementToParse(AsnTag tag, bool constructed, int index)
	{
		return null;
	}

	void IAsnSerializable.Decode(byte[] data, int offset, int count)
	{
		// Copied so the value does not depend on the decoder's buffer.
		text = new byte[count];
		System.Array.Copy(data, offset, text, 0, count);
	}

	void IAsnSerializable.ProcessElements()
	{
	}

	void IAsnSerializable.Encode(AsnEncodingContext writer)
	{
		writer.WritePrimitive(AsnTag.GeneralizedTime, text);
	}
}

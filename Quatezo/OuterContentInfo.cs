using System.Security.Cryptography;

/// <summary>
/// The outer ContentInfo: a content type and, under explicit tag [0], the content element it is
/// bound to. Without an element, the content is skipped when decoding.
/// </summary>
internal class OuterContentInfo : IAsnSerializable
{
	private readonly IAsnSerializable content;
	private readonly PkcsObjectIdentifier expectedType;
	private AsnObjectIdentifier contentType;

	public OuterContentInfo()
	{
	}

	public OuterContentInfo(IAsnSerializable content, PkcsObjectIdentifier contentType)
	{
		this.content = content;
		expectedType = contentType;
		this.contentType = new AsnObjectIdentifier(contentType);
	}

	public PkcsObjectIdentifier ContentType
	{
		get { return contentType == null ? null : contentType.Oid; }
	}

	void IAsnSerializable.Parse(AsnTag tag, bool constructed, int index)
	{
		AsnSerializer.CheckTag(AsnTag.Sequence, tag, constructed);
	}

	/// <summary>
	/// The content is decoded into the bound element only when the type read is the one it is
	/// bound to.
	/// </summary>
	IAsnSerializable IAsnSerializable.GetElementToParse(AsnTag tag, bool constructed, int index)
	{
		switch (index)
		{
			case 0:
				contentType = new AsnObjectIdentifier();
				return contentType;
			case 0x10000:
				if (content == null)
				{
					return null;
				}
				if (contentType == null || contentType.Oid.Value != expectedType.Value)
				{
					throw new CryptographicException(string.Format("Unexpected content type ({0}), {1} expected.", ContentType, expectedType));
				}
				return new AsnExplicitTaggedValue(content, 0);
			default:
				return null;
		}
	}

	void IAsnSerializable.Decode(byte[] data, int offset, int count)
	{
	}

	void IAsnSerializable.ProcessElements()
	{
		if (contentType == null)
		{
			throw new CryptographicException("Content info does not contain a type.");
		}
	}

	void IAsnSerializable.Encode(AsnEncodingContext writer)
	{
		writer.EncodeValues(new AsnObjectIdentifier(expectedType), new AsnExplicitTaggedValue(content, 0));
	}
}

using System.Security.Cryptography;

/// <summary>
/// The outer ContentInfo: a content type and, under explicit tag [0], the content element it is
/// bound to. Without an element, the content is skipped when decoding.
/// </summary>
internal class Quatezo_SG : Quatezo_GB
{
	private readonly Quatezo_GB content;
	private readonly Quatezo_GE expectedType;
	private Quatezo_RG contentType;

	public Quatezo_SG()
	{
	}

	public Quatezo_SG(Quatezo_GB content, Quatezo_GE contentType)
	{
		this.content = content;
		expectedType = contentType;
		this.contentType = new Quatezo_RG(contentType);
	}

	public Quatezo_GE Quatezo_M6D
	{
		get { return contentType == null ? null : contentType.Quatezo_U4C; }
	}

	void Quatezo_GB.Quatezo_CTC(Quatezo_FB tag, bool constructed, int index)
	{
		Quatezo_JB.Quatezo_B1C(Quatezo_FB.M, tag, constructed);
	}

	/// <summary>
	/// The content is decoded into the bound element only when the type read is the one it is
	/// bound to.
	/// </summary>
	Quatezo_GB Quatezo_GB.Quatezo_C1C(Quatezo_FB tag, bool constructed, int index)
	{
		switch (index)
		{
			case 0:
				contentType = new Quatezo_RG();
				return contentType;
			case 0x10000:
				if (content == null)
				{
					return null;
				}
				if (contentType == null || contentType.Quatezo_U4C.Quatezo_J1C != expectedType.Quatezo_J1C)
				{
					throw new CryptographicException(string.Format("Unexpected content type ({0}), {1} expected.", Quatezo_M6D, expectedType));
				}
				return new Quatezo_CB(content, 0);
			default:
				return null;
		}
	}

	void Quatezo_GB.Quatezo_D1C(byte[] data, int offset, int count)
	{
	}

	void Quatezo_GB.Quatezo_I2B()
	{
		if (contentType == null)
		{
			throw new CryptographicException("Content info does not contain a type.");
		}
	}

	void Quatezo_GB.Quatezo_E1C(Quatezo_LB writer)
	{
		writer.Quatezo_P2C(new Quatezo_RG(expectedType), new Quatezo_CB(content, 0));
	}
}

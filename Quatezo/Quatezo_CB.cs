using System.Security.Cryptography;

/// <summary>
/// An element inside explicit context tag [n].
/// </summary>
internal class Quatezo_CB : Quatezo_GB
{
	private readonly Quatezo_GB inner;
	private readonly int tagNumber;
	private bool filled;

	public Quatezo_CB(Quatezo_GB inner, int tagNumber)
	{
		this.inner = inner;
		this.tagNumber = tagNumber;
	}

	void Quatezo_GB.Quatezo_CTC(Quatezo_FB tag, bool constructed, int index)
	{
		if (!constructed)
		{
			throw new CryptographicException("An explicit tag must be constructed.");
		}
	}

	/// <summary>
	/// The first element under the tag is the wrapped one; any other is skipped.
	/// </summary>
	Quatezo_GB Quatezo_GB.Quatezo_C1C(Quatezo_FB tag, bool constructed, int index)
	{
		if (filled)
		{
			return null;
		}
		filled = true;
		return inner;
	}

	void Quatezo_GB.Quatezo_D1C(byte[] data, int offset, int count)
	{
	}

	void Quatezo_GB.Quatezo_I2B()
	{
	}

	void Quatezo_GB.Quatezo_E1C(Quatezo_LB writer)
	{
		writer.WriteExplicit(tagNumber, inner);
	}
}

/// <summary>
/// OCTET STRING.
/// </summary>
internal class Quatezo_RB : Quatezo_GB
{
	private byte[] value;

	public Quatezo_RB()
	{
	}

	public Quatezo_RB(byte[] value, bool copy)
	{
		this.value = copy && value != null ? (byte[])value.Clone() : value;
	}

	public byte[] Quatezo_J1C
	{
		get { return value; }
	}

	void Quatezo_GB.Quatezo_CTC(Quatezo_FB tag, bool constructed, int index)
	{
		Quatezo_JB.Quatezo_B1C(Quatezo_FB.H, tag, constructed);
	}

	Quatezo_GB Quatezo_GB.Quatezo_C1C(Quatezo_FB tag, bool constructed, int index)
	{
		return null;
	}

	void Quatezo_GB.Quatezo_D1C(byte[] data, int offset, int count)
	{
		value = new byte[count];
		System.Array.Copy(data, offset, value, 0, count);
	}

	void Quatezo_GB.Quatezo_I2B()
	{
	}

	void Quatezo_GB.Quatezo_E1C(Quatezo_LB writer)
	{
		writer.WritePrimitive(Quatezo_FB.H, value);
	}
}

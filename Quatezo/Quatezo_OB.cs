/// <summary>
/// GeneralizedTime, kept as its text.
/// </summary>
internal class Quatezo_OB : Quatezo_GB
{
	private byte[] text;

	public Quatezo_OB()
	{
	}

	void Quatezo_GB.Quatezo_CTC(Quatezo_FB tag, bool constructed, int index)
	{
		Quatezo_JB.Quatezo_B1C(Quatezo_FB.R, tag, constructed);
	}

	Quatezo_GB Quatezo_GB.Quatezo_C1C(Quatezo_FB tag, bool constructed, int index)
	{
		return null;
	}

	void Quatezo_GB.Quatezo_D1C(byte[] data, int offset, int count)
	{
		text = new byte[count];
		System.Array.Copy(data, offset, text, 0, count);
	}

	void Quatezo_GB.Quatezo_I2B()
	{
	}

	void Quatezo_GB.Quatezo_E1C(Quatezo_LB writer)
	{
		writer.WritePrimitive(Quatezo_FB.R, text);
	}
}

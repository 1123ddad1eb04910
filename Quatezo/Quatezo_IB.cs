/// <summary>
/// An element that takes anything and keeps nothing: the choice of no known alternative.
/// </summary>
internal class Quatezo_IB : Quatezo_GB
{
	public static readonly Quatezo_GB Quatezo_J1C = new Quatezo_IB();

	private Quatezo_IB()
	{
	}

	void Quatezo_GB.Quatezo_CTC(Quatezo_FB tag, bool constructed, int index)
	{
	}

	Quatezo_GB Quatezo_GB.Quatezo_C1C(Quatezo_FB tag, bool constructed, int index)
	{
		return null;
	}

	void Quatezo_GB.Quatezo_D1C(byte[] data, int offset, int count)
	{
	}

	void Quatezo_GB.Quatezo_I2B()
	{
	}

	void Quatezo_GB.Quatezo_E1C(Quatezo_LB writer)
	{
	}
}

/// <summary>
/// A raw element (ANY): keeps its whole encoding, tag and length included.
/// </summary>
internal class Quatezo_DB : Quatezo_GB
{
	private byte[] encoded;

	public Quatezo_DB()
	{
	}

	public Quatezo_DB(byte[] encoded)
	{
		this.encoded = encoded;
	}

	public byte[] Quatezo_J1C
	{
		get { return encoded; }
	}

	public Quatezo_DB Quatezo_K1C()
	{
		return new Quatezo_DB(encoded == null ? null : (byte[])encoded.Clone());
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
		encoded = new byte[count];
		System.Array.Copy(data, offset, encoded, 0, count);
	}

	public virtual void Quatezo_I2B()
	{
	}

	void Quatezo_GB.Quatezo_E1C(Quatezo_LB writer)
	{
		writer.WriteRaw(encoded);
	}
}

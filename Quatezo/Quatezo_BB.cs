/// <summary>
/// An element under implicit context tag [n]: the tag replaces the element's own, whose kind is
/// given.
/// </summary>
internal class Quatezo_BB : Quatezo_GB
{
	private readonly Quatezo_GB inner;
	private readonly int tagNumber;
	private readonly Quatezo_FB kind;

	public Quatezo_BB(Quatezo_GB inner, int tagNumber, Quatezo_FB kind)
	{
		this.inner = inner;
		this.tagNumber = tagNumber;
		this.kind = kind;
	}

	public int Quatezo_YS
	{
		get { return tagNumber; }
	}

	public Quatezo_GB Quatezo_QUC
	{
		get { return inner; }
	}

	/// <summary>
	/// The kind of the element under the tag.
	/// </summary>
	internal Quatezo_FB Kind
	{
		get { return kind; }
	}

	void Quatezo_GB.Quatezo_CTC(Quatezo_FB tag, bool constructed, int index)
	{
		inner.Quatezo_CTC(kind, constructed, index);
	}

	Quatezo_GB Quatezo_GB.Quatezo_C1C(Quatezo_FB tag, bool constructed, int index)
	{
		return inner.Quatezo_C1C(tag, constructed, index);
	}

	void Quatezo_GB.Quatezo_D1C(byte[] data, int offset, int count)
	{
		inner.Quatezo_D1C(data, offset, count);
	}

	void Quatezo_GB.Quatezo_I2B()
	{
		inner.Quatezo_I2B();
	}

	void Quatezo_GB.Quatezo_E1C(Quatezo_LB writer)
	{
		writer.Quatezo_F1C(tagNumber, inner);
	}
}

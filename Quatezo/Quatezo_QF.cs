using System;
using System.Collections;

/// <summary>
/// SET OF or SEQUENCE OF: subclasses make the element for each child in Quatezo_C1C.
/// </summary>
internal abstract class Quatezo_QF : Quatezo_GB, IEnumerable
{
	private readonly Quatezo_FB tag;
	private readonly ArrayList items = new ArrayList();

	protected Quatezo_QF(Quatezo_FB tag)
	{
		this.tag = tag;
	}

	public ArrayList Quatezo_V6D
	{
		get { return items; }
	}

	public int Count
	{
		get { return items.Count; }
	}

	public object this[int index]
	{
		get { return items[index]; }
		set { items[index] = value; }
	}

	public IEnumerator GetEnumerator()
	{
		return items.GetEnumerator();
	}

	public void CopyTo(Array array, int index)
	{
		items.CopyTo(array, index);
	}

	public void Quatezo_L5C(Quatezo_GB element)
	{
		items.Add(element);
	}

	public void Quatezo_TAD(Quatezo_GB element)
	{
		items.Remove(element);
	}

	public void Quatezo_WAD(int index)
	{
		items.RemoveAt(index);
	}

	public void Quatezo_VAD()
	{
		items.Clear();
	}

	public virtual void Quatezo_CTC(Quatezo_FB actual, bool constructed, int index)
	{
		Quatezo_JB.Quatezo_B1C(tag, actual, constructed);
	}

	public virtual Quatezo_GB Quatezo_C1C(Quatezo_FB actual, bool constructed, int index)
	{
		return null;
	}

	public virtual void Quatezo_D1C(byte[] data, int offset, int count)
	{
	}

	public virtual void Quatezo_I2B()
	{
	}

	public virtual void Quatezo_E1C(Quatezo_LB writer)
	{
		writer.Quatezo_R2C(tag, items);
	}
}

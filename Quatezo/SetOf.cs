/*
 * Base for a DER SET OF or SEQUENCE OF collection. It keeps its elements in an ArrayList and
 * checks the tag given at construction when parsing. On encoding it writes that tag with the
 * items. Subclasses supply the element to fill for each child through GetElementToParse; the base
 * returns null.
 */
using System;
using System.Collections;

/// <summary>
/// SET OF or SEQUENCE OF: subclasses make the element for each child in GetElementToParse.
/// </summary>
internal abstract class SetOf : IAsnSerializable, IEnumerable
{
	private readonly AsnTag tag;
	private readonly ArrayList items = new ArrayList();

	protected SetOf(AsnTag tag)
	{
		this.tag = tag;
	}

	public ArrayList InnerList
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

	public void Add(IAsnSerializable element)
	{
		items.Add(element);
	}

	public void Remove(IAsnSerializable element)
	{
		items.Remove(element);
	}

	public void RemoveAt(int index)
	{
		items.RemoveAt(index);
	}

	public void Clear()
	{
		items.Clear();
	}

	/// <summary>
	/// Only checks the tag and the constructed flag; the children are filled through
	/// GetElementToParse.
	/// </summary>
	public virtual void Parse(AsnTag actual, bool constructed, int index)
	{
		AsnSerializer.CheckTag(tag, actual, constructed);
	}

	public virtual IAsnSerializable GetElementToParse(AsnTag actual, bool constructed, int index)
	{
		return null;
	}

	public virtual void Decode(byte[] data, int offset, int count)
	{
	}

	public virtual void ProcessElements()
	{
	}

	public virtual void Encode(AsnEncodingContext writer)
	{
		writer.EncodeValues(tag, items);
	}
}

/// <summary>
/// A SET OF attribute values kept as raw encoded elements. Each child is read into a new
/// AsnRawElement, which is added to the list.
/// </summary>
internal class SetOfAttributeValues : SetOf, IAsnSerializable
{
    internal SetOfAttributeValues()
        : base(AsnTag.SetOf)
    {
    }

    IAsnSerializable IAsnSerializable.GetElementToParse(AsnTag tag, bool constructed, int tagNumber)
    {
        IAsnSerializable element = new AsnRawElement();
        Add(element);
        return element;
    }

    /// <summary>
    /// Gives each item's raw bytes, so every item must be an AsnRawElement.
    /// </summary>
    public byte[] this[int index]
    {
        get
        {
            return ((AsnRawElement)base[index]).Value;
        }
    }

    public void CopyTo(byte[][] array, int index)
    {
        for (int i = 0; i < Count; i++)
        {
            array[index + i] = this[i];
        }
    }
}

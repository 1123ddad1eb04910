/// <summary>
/// Collection of bit strings; each nested element is added before it is filled.
/// </summary>
internal class Quatezo_VE : Quatezo_QF, Quatezo_GB
{
    internal Quatezo_VE()
        : base(Quatezo_FB.L)
    {
    }

    Quatezo_GB Quatezo_GB.Quatezo_C1C(Quatezo_FB tag, bool constructed, int tagNumber)
    {
        Quatezo_GB element = new Quatezo_DB();
        Quatezo_L5C(element);
        return element;
    }

    /// <summary>
    /// Returns the bytes of the element at the given index.
    /// </summary>
    public byte[] this[int index]
    {
        get
        {
            return ((Quatezo_DB)base[index]).Quatezo_J1C;
        }
    }

    public void Quatezo_YYC(byte[][] array, int index)
    {
        for (int i = 0; i < Count; i++)
        {
            array[index + i] = this[i];
        }
    }
}

using Quatezo.Security.Cryptography.Pkcs;
/// <summary>
/// Collection whose nested elements are each created as a new Quatezo_SE and added before being
/// filled.
/// </summary>
internal class Quatezo_TE : Quatezo_QF, Quatezo_GB
{
    public Quatezo_TE()
        : base(Quatezo_FB.L)
    {
    }

    Quatezo_GB Quatezo_GB.Quatezo_C1C(Quatezo_FB tag, bool constructed, int tagNumber)
    {
        Quatezo_GB element = new Quatezo_SE();
        base.Quatezo_L5C(element);
        return element;
    }

    public Quatezo_SE this[int index]
    {
        get
        {
            return (Quatezo_SE)base[index];
        }
    }

    public void Quatezo_L5C(Quatezo_SE item)
    {
        base.Quatezo_L5C(item);
    }

    /// <summary>
    /// Removes the element at the given index.
    /// </summary>
    public void Quatezo_E3D(int index)
    {
        Quatezo_WAD(index);
    }
}

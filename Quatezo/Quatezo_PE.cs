using System;

/// <summary>
/// Collection of distribution points; null entries are rejected when added through this type.
/// </summary>
internal class Quatezo_PE : Quatezo_QF, Quatezo_GB
{
    public Quatezo_PE()
        : base(Quatezo_FB.M)
    {
    }

    Quatezo_GB Quatezo_GB.Quatezo_C1C(Quatezo_FB tag, bool constructed, int tagNumber)
    {
        // Each nested element gets a new point, added to the collection before it is returned, so
        // the decoder fills it in place.
        Quatezo_GB element = new Quatezo_QE();
        base.Quatezo_L5C(element);
        return element;
    }

    public void Quatezo_L5C(Quatezo_QE distributionPoint)
    {
        if (distributionPoint == null)
            throw new ArgumentNullException("distributionPoint");
        base.Quatezo_L5C(distributionPoint);
    }

    public void Quatezo_TAD(Quatezo_QE distributionPoint)
    {
        if (distributionPoint == null)
            throw new ArgumentNullException("distributionPoint");
        base.Quatezo_TAD(distributionPoint);
    }

    public void Quatezo_UAD()
    {
        Quatezo_VAD();
    }

    /// <summary>
    /// Casts each stored element to the point type.
    /// </summary>
    public Quatezo_QE this[int index]
    {
        get
        {
            Quatezo_QE poi = (Quatezo_QE)base[index];
            return poi;
        }
    }

    void Quatezo_GB.Quatezo_I2B()
    {
    }

    public void Quatezo_YYC(Quatezo_QE[] array, int index)
    {
        this.CopyTo(array, index);
    }
}

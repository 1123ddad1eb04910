/*
 * Keeps a sequence of DistributionPoint entries; while parsing, every nested element, whatever its
 * tag, becomes a new DistributionPoint that is added before the parser fills it.
 */
using System;

internal class CrlDistributionPoints : SetOf, IAsnSerializable
{
    public CrlDistributionPoints()
        : base(AsnTag.Sequence)
    {
    }

    IAsnSerializable IAsnSerializable.GetElementToParse(AsnTag tag, bool constructed, int tagNumber)
    {
        IAsnSerializable element = new DistributionPoint();
        base.Add(element);
        return element;
    }

    public void Add(DistributionPoint distributionPoint)
    {
        if (distributionPoint == null)
            throw new ArgumentNullException("distributionPoint");
        base.Add(distributionPoint);
    }

    public void Remove(DistributionPoint distributionPoint)
    {
        if (distributionPoint == null)
            throw new ArgumentNullException("distributionPoint");
        base.Remove(distributionPoint);
    }

    public DistributionPoint this[int index]
    {
        get
        {
            return (DistributionPoint)base[index];
        }
    }

    /// <summary>
    /// Nothing is left to do after parsing, because GetElementToParse already added each element as
    /// it created it.
    /// </summary>
    void IAsnSerializable.ProcessElements()
    {
    }
}

using Quatezo.Security.Cryptography.Pkcs;
/// <summary>
/// Collection whose nested elements are each created as a new Quatezo_SE and added before being
/// filled.
/// </summary>
internal class DigestAlgorithmIdentifiers : SetOf, IAsnSerializable
{
    public DigestAlgorithmIdentifiers()
        : base(AsnTag.L)
    {
    }

    IAsnSerializable IAsnSerializable.GetElementToParse(AsnTag tag, bool constructed, int tagNumber)
    {
        IAsnSerializable element = new Quatezo_SE();
        base.Add(element);
        return element;
    }

    public Quatezo_SE this[int index]
    {
        get
        {
            return (Quatezo_SE)base[index];
        }
    }

    public void Add(Quatezo_SE item)
    {
        base.Add(item);
    }
}

using Quatezo.Security.Cryptography.Pkcs;
/// <summary>
/// Collection whose nested elements are each created as a new PkcsAlgorithmIdentifier and added before being
/// filled.
/// </summary>
internal class DigestAlgorithmIdentifiers : SetOf, IAsnSerializable
{
    public DigestAlgorithmIdentifiers()
        : base(AsnTag.SetOf)
    {
    }

    IAsnSerializable IAsnSerializable.GetElementToParse(AsnTag tag, bool constructed, int tagNumber)
    {
        IAsnSerializable element = new PkcsAlgorithmIdentifier();
        base.Add(element);
        return element;
    }

    public PkcsAlgorithmIdentifier this[int index]
    {
        get
        {
            return (PkcsAlgorithmIdentifier)base[index];
        }
    }

    public void Add(PkcsAlgorithmIdentifier item)
    {
        base.Add(item);
    }
}

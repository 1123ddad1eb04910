/*
 * Holds an ASN.1 element whose value is a DistinguishedName: built from a name it keeps that
 * name's raw data, and after parsing ProcessElements rebuilds the name from the element value.
 */
using System.Security.Cryptography;

internal class AlgorithmIdentifier : AsnRawElement
{
    private DistinguishedName algId;

    public AlgorithmIdentifier()
    {
    }

    public AlgorithmIdentifier(DistinguishedName algorithm) : base(algorithm.GetRawData())
    {
        algId = algorithm;
    }

    public DistinguishedName Algorithm
    {
        get
        {
            return algId;
        }
    }

    public override void ProcessElements()
    {
        base.ProcessElements();
        algId = new DistinguishedName(base.Value);
    }
}

using System.Security.Cryptography;

internal class AlgorithmIdentifier : Quatezo_DB
{
    private Quatezo_OE algId;

    public AlgorithmIdentifier()
    {
    }

    public AlgorithmIdentifier(Quatezo_OE algorithm) : base(algorithm.Quatezo_Y2C())
    {
        algId = algorithm;
    }

    public Quatezo_OE Algorithm
    {
        get
        {
            return algId;
        }
    }

    public new Quatezo_OE Quatezo_J1C => Algorithm;

    public override void Quatezo_I2B()
    {
        base.Quatezo_I2B();
        algId = new Quatezo_OE(base.Quatezo_J1C);
    }
}

/// <summary>
/// A distribution point whose fields are picked by the tag number read for each nested element.
/// </summary>
internal class Quatezo_QE : Quatezo_GB
{
    private const int DistributionPointNameField = 65536;
    private const int ReasonsField = 65537;
    private const int CrlIssuerField = 65538;

    Quatezo_RE distributionPointName;
    Quatezo_DB reasons;
    Quatezo_DB crlIssuer;

    /// <summary>
    /// Null when no point name was set or decoded.
    /// </summary>
    public string Quatezo_K2D
    {
        get
        {
            if (distributionPointName == null)
                return null;
            return distributionPointName.Quatezo_K2D;
        }
    }

    internal Quatezo_QE()
    {
    }

    public Quatezo_QE(string uri)
    {
        distributionPointName = new Quatezo_RE();
        distributionPointName.Quatezo_K2D = uri;
    }

    void Quatezo_GB.Quatezo_CTC(Quatezo_FB tag, bool constructed, int tagNumber)
    {
        Quatezo_JB.Quatezo_B1C(Quatezo_FB.M, tag, constructed);
    }

    /// <summary>
    /// Each field is created fresh and returned wrapped with its tag number 0, 1 or 2; an unknown
    /// tag gives null.
    /// </summary>
    Quatezo_GB Quatezo_GB.Quatezo_C1C(Quatezo_FB tag, bool constructed, int tagNumber)
    {
        int field = tagNumber;
        switch (field)
        {
            case DistributionPointNameField:
                distributionPointName = new Quatezo_RE();
                return new Quatezo_CB(distributionPointName, 0);
            case ReasonsField:
                reasons = new Quatezo_DB();
                return new Quatezo_CB(reasons, 1);
            case CrlIssuerField:
                crlIssuer = new Quatezo_DB();
                return new Quatezo_CB(crlIssuer, 2);
            default:
                return null;
        }
    }

    void Quatezo_GB.Quatezo_D1C(byte[] data, int offset, int length)
    {
    }

    void Quatezo_GB.Quatezo_I2B()
    {
    }

    void Quatezo_GB.Quatezo_E1C(Quatezo_LB encoder)
    {
        encoder.Quatezo_P2C(
            new Quatezo_CB(distributionPointName, 0)
            );
    }
}

/// <summary>
/// Holds an ASN.1 SEQUENCE with a name, reasons and issuer field, built either from a URI or by
/// parsing. The parser first calls Parse to require a SEQUENCE tag, then GetElementToParse for each
/// child, which creates a holder for the matching field and wraps it in an explicit tag of 0, 1 or
/// 2. Encoding writes back only the name.
/// </summary>
internal class DistributionPoint : IAsnSerializable
{
    /// <summary>
    /// GetElementToParse compares the incoming tagNumber against these values to choose which field
    /// a child element fills.
    /// </summary>
    private const int DistributionPointNameField = 65536;
    private const int ReasonsField = 65537;
    private const int CrlIssuerField = 65538;

    DistributionPointName distributionPointName;
    AsnRawElement reasons;
    AsnRawElement crlIssuer;

    public string Uri
    {
        get
        {
            // Null when no name has been parsed or set.
            if (distributionPointName == null)
                return null;
            return distributionPointName.Uri;
        }
    }

    /// <summary>
    /// Leaves every field null until parsing assigns them.
    /// </summary>
    internal DistributionPoint()
    {
    }

    public DistributionPoint(string uri)
    {
        distributionPointName = new DistributionPointName();
        distributionPointName.Uri = uri;
    }

    void IAsnSerializable.Parse(AsnTag tag, bool constructed, int tagNumber)
    {
        AsnSerializer.CheckTag(AsnTag.Sequence, tag, constructed);
    }

    IAsnSerializable IAsnSerializable.GetElementToParse(AsnTag tag, bool constructed, int tagNumber)
    {
        int field = tagNumber;
        // A repeated tag replaces the earlier holder, so the last one wins; unrecognised tag
        // numbers return null.
        switch (field)
        {
            case DistributionPointNameField:
                distributionPointName = new DistributionPointName();
                return new AsnExplicitTaggedValue(distributionPointName, 0);
            case ReasonsField:
                reasons = new AsnRawElement();
                return new AsnExplicitTaggedValue(reasons, 1);
            case CrlIssuerField:
                crlIssuer = new AsnRawElement();
                return new AsnExplicitTaggedValue(crlIssuer, 2);
            default:
                return null;
        }
    }

    void IAsnSerializable.Decode(byte[] data, int offset, int length)
    {
    }

    void IAsnSerializable.ProcessElements()
    {
    }

    void IAsnSerializable.Encode(AsnEncodingContext encoder)
    {
        // Reasons and crlIssuer are not written.
        encoder.EncodeValues(
            new AsnExplicitTaggedValue(distributionPointName, 0)
            );
    }
}

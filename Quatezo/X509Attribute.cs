/// <summary>
/// Parses an ASN.1 SET OF attribute entries and adds a new AttributeValueContainer for each child.
/// Each container reads an OID followed by a raw value and writes them back in that order.
/// </summary>
internal class X509Attribute : SetOf, IAsnSerializable {
    internal X509Attribute() : base(AsnTag.SetOf) {
    }

    IAsnSerializable IAsnSerializable.GetElementToParse(AsnTag antecedent, bool explicitTagging, int tagNumber) {
        IAsnSerializable element = new AttributeValueContainer();
        Add(element);
        return element;
    }
}

internal class AttributeValueContainer : IAsnSerializable {
    public PkcsObjectIdentifier Oid {
        get {
            return oid.Oid;
        }
    }

    public byte[] Value {
        get {
            return octs.Value;
        }
    }

    /// <summary>
    /// Both fields are created up front and handed out by GetElementToParse, so Oid and Value
    /// return whatever the parse filled in.
    /// </summary>
    private readonly AsnObjectIdentifier oid = new AsnObjectIdentifier();
    private readonly AsnRawElement octs = new AsnRawElement();

    void IAsnSerializable.Parse(AsnTag antecedent, bool explicitTagging, int tagNumber) {
        AsnSerializer.CheckTag(AsnTag.Sequence, antecedent, explicitTagging); // Decode
    }

    /// <summary>
    /// tagNumber 0 is the OID and 1 the raw value; any other child returns null.
    /// </summary>
    IAsnSerializable IAsnSerializable.GetElementToParse(AsnTag antecedent, bool explicitTagging, int tagNumber) {
        switch (tagNumber) {
            case 0:
                return oid;

            case 1:
                return octs;

            default:
                return null;
        }
    }

    void IAsnSerializable.Decode(byte[] buffer, int valueOff, int length) {
    }

    void IAsnSerializable.ProcessElements() {
    }

    void IAsnSerializable.Encode(AsnEncodingContext writer) {
        writer.EncodeValues(oid, octs);
    }
}

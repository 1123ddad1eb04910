internal class X509Attribute : Quatezo_QF, Quatezo_GB {
    internal X509Attribute() : base(Quatezo_FB.L) {
    }

    Quatezo_GB Quatezo_GB.Quatezo_C1C(Quatezo_FB antecedent, bool explicitTagging, int tagNumber) {
        Quatezo_GB element = new AttributeValueContainer();
        Quatezo_L5C(element);
        return element;
    }
}

internal class AttributeValueContainer : Quatezo_GB {
    public Quatezo_GE Oid {
        get {
            return oid.Quatezo_U4C;
        }
    }

    public byte[] Value {
        get {
            return octs.Quatezo_J1C;
        }
    }

    public Quatezo_GE Quatezo_JAA => Oid;

    public byte[] Quatezo_J1C => Value;

    private readonly Quatezo_RG oid = new Quatezo_RG();
    private readonly Quatezo_DB octs = new Quatezo_DB();

    void Quatezo_GB.Quatezo_CTC(Quatezo_FB antecedent, bool explicitTagging, int tagNumber) {
        Quatezo_JB.Quatezo_B1C(Quatezo_FB.M, antecedent, explicitTagging); // Decode
    }

    Quatezo_GB Quatezo_GB.Quatezo_C1C(Quatezo_FB antecedent, bool explicitTagging, int tagNumber) {
        switch (tagNumber) {
            case 0:
                return oid;

            case 1:
                return octs;

            default:
                return null;
        }
    }

    void Quatezo_GB.Quatezo_D1C(byte[] buffer, int valueOff, int length) {
    }

    void Quatezo_GB.Quatezo_I2B() {
    }

    void Quatezo_GB.Quatezo_E1C(Quatezo_LB writer) {
        writer.Quatezo_P2C(oid, octs);
    }
}

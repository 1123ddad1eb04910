internal class X509AttributeSet : Quatezo_QF, Quatezo_GB {
    internal X509AttributeSet() : base(Quatezo_FB.M) {
    }

    Quatezo_GB Quatezo_GB.Quatezo_C1C(Quatezo_FB antecedent, bool explicitTagging, int tagNumber) {
        Quatezo_GB element = new X509Attribute();
        Quatezo_L5C(element);
        return element;
    }

    public new X509Attribute this[int index] {
        get {
            return (X509Attribute)base[index];
        }
    }
}

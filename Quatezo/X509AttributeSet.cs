/// <summary>
/// A SEQUENCE of attributes: each parsed child becomes a new X509Attribute added to the list, and
/// the indexer casts entries back to X509Attribute.
/// </summary>
internal class X509AttributeSet : SetOf, IAsnSerializable {
    internal X509AttributeSet() : base(AsnTag.Sequence) {
    }

    IAsnSerializable IAsnSerializable.GetElementToParse(AsnTag antecedent, bool explicitTagging, int tagNumber) {
        IAsnSerializable element = new X509Attribute();
        Add(element);
        return element;
    }

    public new X509Attribute this[int index] {
        get {
            return (X509Attribute)base[index];
        }
    }
}

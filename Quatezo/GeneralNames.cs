/*
 * Keeps general names as implicitly tagged IA5 strings, built either while parsing or through Add,
 * and returns the values of one kind by matching the tag number.
 */
using System.Collections;
using System.Text;

internal class GeneralNames : SetOf, IAsnSerializable
{
    internal GeneralNames() : base(AsnTag.Sequence) {
    }

    IAsnSerializable IAsnSerializable.GetElementToParse(AsnTag tag, bool constructed, int index) {
        // The index carries 0x10000 plus the context tag number, which the subtraction below
        // removes; only tags 1, 2 and 6 are kept and any other index returns null.
        if (index != 0x00010001 && index != 0x00010002 && index != 0x00010006)
            return null;

        IAsnSerializable name = new AsnImplicitTaggedValue(new AsnCharacterString(), index - 0x00010000, AsnTag.IA5String);
        Add(name);
        return name;
    }

    public void Add(string name, GeneralNameType type) {
        Add(new AsnImplicitTaggedValue(new AsnCharacterString(AsnTag.IA5String, Encoding.ASCII.GetBytes(name)), (int)type, AsnTag.IA5String));
    }

    public string[] GetNames(GeneralNameType type) {
        int tagNumber = (int)type;
        ArrayList names = new ArrayList();
        // Uri selects tag number 6 and DnsName 2.
        foreach (AsnImplicitTaggedValue item in this) {
            if (item.TagNumber == tagNumber)
                names.Add(((AsnCharacterString)item.InnerElement).Value);
        }
        return (string[])names.ToArray(typeof(string));
    }
}

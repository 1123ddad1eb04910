using System.Collections;
using System.Text;

internal class Quatezo_JH : Quatezo_QF, Quatezo_GB
{
    internal Quatezo_JH() : base(Quatezo_FB.M) {
    }

    /// <summary>
    /// Only these three indices are kept; any other name is skipped. The stored tag is index minus
    /// 0x00010000, so 0x00010006 becomes 6.
    /// </summary>
    Quatezo_GB Quatezo_GB.Quatezo_C1C(Quatezo_FB tag, bool constructed, int index) {
        if (index != 0x00010001 && index != 0x00010002 && index != 0x00010006)
            return null;

        Quatezo_GB name = new Quatezo_BB(new Quatezo_PB(), index - 0x00010000, Quatezo_FB.P);
        Quatezo_L5C(name);
        return name;
    }

    public void Quatezo_L5C(string name, Quatezo_KH type) {
        // Characters outside ASCII become '?' under Encoding.ASCII.
        Quatezo_L5C(new Quatezo_BB(new Quatezo_PB(Quatezo_FB.P, Encoding.ASCII.GetBytes(name)), (int)type, Quatezo_FB.P));
    }

    /// <summary>
    /// Returns matches in stored order, or an empty array when none match.
    /// </summary>
    public string[] Quatezo_H6C(Quatezo_KH type) {
        int tagNumber = (int)type;
        ArrayList names = new ArrayList();
        foreach (Quatezo_BB item in this) {
            if (item.Quatezo_YS == tagNumber)
                names.Add(((Quatezo_PB)item.Quatezo_QUC).Quatezo_K3C);
        }
        return (string[])names.ToArray(typeof(string));
    }
}

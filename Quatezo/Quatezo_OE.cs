using System;
using System.Collections;
using System.Globalization;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

/// <summary>
/// Wraps an X500DistinguishedName; every query below re-decodes the encoded bytes, so results
/// always follow the stored encoding.
/// </summary>
[Serializable()]
internal class Quatezo_OE
{
    X500DistinguishedName distinguishedName;

    public Quatezo_OE(byte[] encodedName)
    {
        distinguishedName = new X500DistinguishedName(encodedName);
    }

    public Quatezo_OE(String dn)
    {
        if (dn == null)
            throw new ArgumentNullException("dn");
        // The string is parsed with the Reversed flag, then the object is rebuilt from its encoded
        // bytes alone, so the flags are not kept and later output is decoded from the stored
        // order.
        distinguishedName = new X500DistinguishedName(dn, X500DistinguishedNameFlags.Reversed); // reverses the dn
        distinguishedName = new X500DistinguishedName(distinguishedName.RawData);
    }

    [System.Security.SecuritySafeCritical]
    internal Quatezo_JK Quatezo_NDD()
    {
        byte[] rawData = distinguishedName.RawData;
        // The block holds two pointer-sized slots and then the name bytes; with IntPtr.Size 8, a
        // 100-byte name needs 116 bytes, with the data at offset 16.
        Quatezo_JK blob = new Quatezo_JK((rawData.Length + (2 * IntPtr.Size)));
        blob.Quatezo_SYC(0, rawData.Length);
        // IntPtr.Add is not available in Whidbey: so we do pointer arithmetics ourself
        blob.Quatezo_TYC(IntPtr.Size, new IntPtr(blob.Quatezo_PYC().ToInt64() + (2 * IntPtr.Size)));
        blob.Quatezo_UYC(rawData, 0, rawData.Length, 2 * IntPtr.Size);
        return blob;
    }

    public string Quatezo_Z5C()
    {
        byte[] rawData = distinguishedName.RawData;

        X509AttributeSet sequence = new X509AttributeSet();
        Quatezo_JB.Quatezo_A2C(sequence, rawData);
        foreach (X509Attribute attributeSet in sequence)
        {
            foreach (AttributeValueContainer attribute in attributeSet)
            {
                // Returns the value of the first matching attribute, or null when none matches.
                if (attribute.Quatezo_JAA.Quatezo_J1C == "2.5.4.3")
                {
                    Quatezo_PB value = Quatezo_PB.Quatezo_A3C(attribute.Quatezo_J1C);
                    return value.Quatezo_K3C;
                }
            }
        }
        return null;
    }

    public string[] Quatezo_E6C()
    {
        byte[] rawData = distinguishedName.RawData;

        // Values that decode to null are skipped; with no match the result is an empty array,
        // never null.
        ArrayList addresses = new ArrayList();
        X509AttributeSet sequence = new X509AttributeSet();
        Quatezo_JB.Quatezo_A2C(sequence, rawData);
        foreach (X509Attribute attributeSet in sequence)
        {
            foreach (AttributeValueContainer attribute in attributeSet)
            {
                if (attribute.Quatezo_JAA.Quatezo_J1C == "1.2.840.113549.1.9.1")
                {
                    Quatezo_PB value = Quatezo_PB.Quatezo_A3C(attribute.Quatezo_J1C);
                    if (value.Quatezo_K3C != null)
                        addresses.Add(value.Quatezo_K3C);
                }
            }
        }
        return (string[])addresses.ToArray(typeof(string));
    }

    internal bool Quatezo_J6C(string emailAddress)
    {
        byte[] rawData = distinguishedName.RawData;

        X509AttributeSet sequence = new X509AttributeSet();
        Quatezo_JB.Quatezo_A2C(sequence, rawData);
        foreach (X509Attribute attributeSet in sequence)
        {
            foreach (AttributeValueContainer attribute in attributeSet)
            {
                if (attribute.Quatezo_JAA.Quatezo_J1C == "1.2.840.113549.1.9.1")
                {
                    Quatezo_PB value = Quatezo_PB.Quatezo_A3C(attribute.Quatezo_J1C);
                    if (String.Compare(value.ToString(), emailAddress, true, CultureInfo.InvariantCulture) == 0)
                        return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Returns a new instance without attributes of this OID; the stored name is not changed.
    /// </summary>
    internal Quatezo_OE Quatezo_E2D()
    {
        byte[] rawData = distinguishedName.RawData;
        X509AttributeSet sequence = new X509AttributeSet();
        Quatezo_JB.Quatezo_A2C(sequence, rawData);
        for (int i = 0; i < sequence.Count; i++)
        {
            X509Attribute attributeSet = sequence[i];
            for (int j = 0; j < attributeSet.Count; j++)
            {
                AttributeValueContainer attribute = (AttributeValueContainer)attributeSet[j];
                if (attribute.Quatezo_JAA.Quatezo_J1C == "1.2.840.113549.1.9.2")
                {
                    attributeSet.Quatezo_WAD(j);
                    // Step back so the element that moved into slot j is not skipped.
                    j--;
                }
            }
            // An attribute set left empty is dropped as a whole, with i stepped back for the same
            // reason.
            if (attributeSet.Count == 0)
            {
                sequence.Quatezo_WAD(i);
                i--;
            }
        }
        rawData = Quatezo_LB.Quatezo_U2C(sequence);
        return new Quatezo_OE(rawData);
    }

    /// <summary>
    /// Compares the encoded bytes only; two names that decode alike but are encoded differently are
    /// unequal.
    /// </summary>
    public override Boolean Equals(Object obj)
    {
        Quatezo_OE other = (obj as Quatezo_OE);
        if (other == null)
            return false;

        byte[] rawData = distinguishedName.RawData;
        byte[] otherRawData = other.distinguishedName.RawData;
        if (rawData.Length != otherRawData.Length)
            return false;
        for (int i = 0; i < rawData.Length; i++)
            if (rawData[i] != otherRawData[i])
                return false;
        return true;
    }

    public override Int32 GetHashCode()
    {
        // Depends only on the encoded bytes, which keeps it consistent with Equals. Bytes {1, 2}
        // give 1, then (1 << 4) ^ 2 = 18; an empty encoding gives 0.
        byte[] rawData = distinguishedName.RawData;
        int hash = 0;
        for (int i = 0; i < rawData.Length; i++)
            hash = (hash << 4) ^ (rawData[i] ^ (hash >> 28));
        return hash;
    }

    /// <summary>
    /// Returns a new array on each call.
    /// </summary>
    public byte[] Quatezo_Y2C()
    {
        return (byte[])(distinguishedName.RawData.Clone());
    }

    public override String ToString()
    {
        return distinguishedName.Name;
    }
}

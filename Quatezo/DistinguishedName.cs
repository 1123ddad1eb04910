/*
 * Wraps an X500DistinguishedName and answers queries from its encoding: each query method
 * deserializes RawData into an X509AttributeSet, walks every attribute of every set and matches
 * attributes by OID string. WithoutUnstructuredName edits that parsed form and re-encodes it into
 * a new instance, leaving this one as it was. Equality and hashing both work on the encoded bytes,
 * so they agree.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

[Serializable()]
internal class DistinguishedName
{
    X500DistinguishedName distinguishedName;

    public DistinguishedName(byte[] encodedName)
    {
        distinguishedName = new X500DistinguishedName(encodedName);
    }

    public DistinguishedName(String dn)
    {
        if (dn == null)
            throw new ArgumentNullException("dn");
        distinguishedName = new X500DistinguishedName(dn, X500DistinguishedNameFlags.Reversed); // reverses the dn
        // Rebuilding from RawData makes this instance the same as one made by the byte-array
        // constructor from the reversed encoding.
        distinguishedName = new X500DistinguishedName(distinguishedName.RawData);
    }

    [System.Security.SecuritySafeCritical]
    internal NativeMemoryBlock ToNativeBlob()
    {
        byte[] rawData = distinguishedName.RawData;
        // Layout: an Int32 length in the first pointer-sized slot, a pointer in the second, then
        // the bytes; with IntPtr.Size 8 and a 100-byte name the block is 116 bytes, and the
        // pointer at offset 8 holds the block address plus 16.
        NativeMemoryBlock blob = new NativeMemoryBlock((rawData.Length + (2 * IntPtr.Size)));
        blob.WriteInt32(0, rawData.Length);
        // IntPtr.Add is not available in Whidbey: so we do pointer arithmetics ourself
        blob.WriteIntPtr(IntPtr.Size, new IntPtr(blob.GetPointer().ToInt64() + (2 * IntPtr.Size)));
        blob.WriteBytes(rawData, 0, rawData.Length, 2 * IntPtr.Size);
        // The embedded pointer refers into the block itself, so the caller must keep the block
        // alive while the pointer is used.
        return blob;
    }

    public string GetCommonName()
    {
        byte[] rawData = distinguishedName.RawData;

        X509AttributeSet sequence = new X509AttributeSet();
        AsnSerializer.Deserialize(sequence, rawData);
        foreach (X509Attribute attributeSet in sequence)
        {
            foreach (AttributeValueContainer attribute in attributeSet)
            {
                // The first match in encoding order wins; later matches are ignored.
                if (attribute.Oid.Value == "2.5.4.3")
                {
                    AsnCharacterString value = AsnCharacterString.FromEncoded(attribute.Value);
                    return value.Value;
                }
            }
        }
        return null;
    }

    public string[] GetEmailAddresses()
    {
        byte[] rawData = distinguishedName.RawData;

        ArrayList addresses = new ArrayList();
        X509AttributeSet sequence = new X509AttributeSet();
        AsnSerializer.Deserialize(sequence, rawData);
        foreach (X509Attribute attributeSet in sequence)
        {
            foreach (AttributeValueContainer attribute in attributeSet)
            {
                if (attribute.Oid.Value == "1.2.840.113549.1.9.1")
                {
                    AsnCharacterString value = AsnCharacterString.FromEncoded(attribute.Value);
                    // Values that decode to null are skipped, and an encoding with no match gives
                    // an empty array, not null.
                    if (value.Value != null)
                        addresses.Add(value.Value);
                }
            }
        }
        return (string[])addresses.ToArray(typeof(string));
    }

    internal bool HasEmailAddress(string emailAddress)
    {
        byte[] rawData = distinguishedName.RawData;

        X509AttributeSet sequence = new X509AttributeSet();
        AsnSerializer.Deserialize(sequence, rawData);
        foreach (X509Attribute attributeSet in sequence)
        {
            foreach (AttributeValueContainer attribute in attributeSet)
            {
                if (attribute.Oid.Value == "1.2.840.113549.1.9.1")
                {
                    AsnCharacterString value = AsnCharacterString.FromEncoded(attribute.Value);
                    // Compares the decoded value's ToString result, ignoring case under the
                    // invariant culture.
                    if (String.Compare(value.ToString(), emailAddress, true, CultureInfo.InvariantCulture) == 0)
                        return true;
                }
            }
        }
        return false;
    }

    internal DistinguishedName WithoutUnstructuredName()
    {
        byte[] rawData = distinguishedName.RawData;
        X509AttributeSet sequence = new X509AttributeSet();
        AsnSerializer.Deserialize(sequence, rawData);
        for (int i = 0; i < sequence.Count; i++)
        {
            X509Attribute attributeSet = sequence[i];
            for (int j = 0; j < attributeSet.Count; j++)
            {
                AttributeValueContainer attribute = (AttributeValueContainer)attributeSet[j];
                if (attribute.Oid.Value == "1.2.840.113549.1.9.2")
                {
                    attributeSet.RemoveAt(j);
                    // Stepping back after RemoveAt keeps the element that shifted into slot j from
                    // being skipped; the same holds for i below, where a set left empty is
                    // dropped.
                    j--;
                }
            }
            if (attributeSet.Count == 0)
            {
                sequence.RemoveAt(i);
                i--;
            }
        }
        rawData = AsnEncodingContext.GetEncoded(sequence);
        return new DistinguishedName(rawData);
    }

    public override Boolean Equals(Object obj)
    {
        DistinguishedName other = (obj as DistinguishedName);
        if (other == null)
            return false;

        byte[] rawData = distinguishedName.RawData;
        byte[] otherRawData = other.distinguishedName.RawData;
        // Byte-by-byte comparison means names with the same attributes in another order or string
        // type are unequal.
        if (rawData.Length != otherRawData.Length)
            return false;
        for (int i = 0; i < rawData.Length; i++)
            if (rawData[i] != otherRawData[i])
                return false;
        return true;
    }

    public override Int32 GetHashCode()
    {
        byte[] rawData = distinguishedName.RawData;
        int hash = 0;
        for (int i = 0; i < rawData.Length; i++)
            hash = (hash << 4) ^ (rawData[i] ^ (hash >> 28));
        return hash;
    }

    public byte[] GetRawData()
    {
        // The clone means changes to the returned array do not reach this instance.
        return (byte[])(distinguishedName.RawData.Clone());
    }

    public override String ToString()
    {
        return distinguishedName.Name;
    }
}

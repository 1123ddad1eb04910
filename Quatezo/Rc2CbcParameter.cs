/*
 * Holds RC2-CBC parameters as an ASN.1 SEQUENCE of a version integer and an initialization vector
 * octet string. Building one maps a key length of 40, 64 or 128 bits to its version constant, and
 * EffectiveKeySize maps a stored or decoded version back. The decoder fills the existing fields in
 * place through GetElementToParse.
 */
using System.Security.Cryptography;

internal class Rc2CbcParameter : IAsnSerializable
{
    private const int Rc2Version40 = 160;
    private const int Rc2Version64 = 120;
    private const int Rc2Version128 = 58;
    private const int VersionField = 0;
    private const int IvField = 1;

    private readonly AsnInteger version;
    private readonly AsnOctetString iv;

    /// <summary>
    /// Empty fields for the decoder to fill through GetElementToParse.
    /// </summary>
    public Rc2CbcParameter()
    {
        version = new AsnInteger();
        iv = new AsnOctetString();
    }

    public Rc2CbcParameter(int keyLength, byte[] initializationVector)
    {
        // Any other length throws. For example, 128 is stored as version 58, and EffectiveKeySize
        // turns that back into 128.
        switch (keyLength)
        {
            case 40:
                keyLength = Rc2Version40;
                break;
            case 64:
                keyLength = Rc2Version64;
                break;
            case 128:
                keyLength = Rc2Version128;
                break;
            default:
                throw new CryptographicException("Invalid RC2 key length encountered.");
        }

        version = new AsnInteger(keyLength);
        iv = new AsnOctetString(initializationVector, true);
    }

    public int EffectiveKeySize
    {
        get
        {
            int versionValue = version.ToInt32();
            switch (versionValue)
            {
                case Rc2Version64:
                    return 64;
                case Rc2Version128:
                    return 128;
            }
            // A version outside the three constants, as decoded input may carry, reaches the
            // throw.
            if (versionValue == Rc2Version40)
                return 40;
            throw new CryptographicException("Invalid RC2 key length encountered.");
        }
    }

    public byte[] IV
    {
        get
        {
            return iv.Value;
        }
    }

    void IAsnSerializable.Parse(AsnTag tag, bool constructed, int tagNumber)
    {
        AsnSerializer.CheckTag(AsnTag.Sequence, tag, constructed);
    }

    IAsnSerializable IAsnSerializable.GetElementToParse(AsnTag tag, bool constructed, int tagNumber)
    {
        // Position 0 is the version and 1 is the IV. The instances made by the constructor are
        // returned, so the readonly fields receive the decoded values.
        int field = tagNumber;
        switch (field)
        {
            case VersionField:
                return version;
            case IvField:
                return iv;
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
        encoder.StartMarking();
        encoder.EncodeValues(version, iv);
        encoder.StopMarking();
    }
}

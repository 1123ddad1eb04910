using System.Security.Cryptography;

/// <summary>
/// RC2 parameters: a version number standing for the key length, and the IV.
/// </summary>
internal class Quatezo_UE : Quatezo_GB
{
    private const int Rc2Version40 = 160;
    private const int Rc2Version64 = 120;
    private const int Rc2Version128 = 58;
    private const int VersionField = 0;
    private const int IvField = 1;

    private readonly Quatezo_NB version;
    private readonly Quatezo_RB iv;

    /// <summary>
    /// Empty fields for the decoder to fill through Quatezo_C1C.
    /// </summary>
    public Quatezo_UE()
    {
        version = new Quatezo_NB();
        iv = new Quatezo_RB();
    }

    public Quatezo_UE(int keyLength, byte[] initializationVector)
    {
        // Only key lengths 40, 64 and 128 are accepted; each is stored as its version number, so
        // 128 becomes 58.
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

        version = new Quatezo_NB(keyLength);
        iv = new Quatezo_RB(initializationVector, true);
    }

    /// <summary>
    /// Maps the stored version back to a key length, so 160 gives 40; any other version throws.
    /// </summary>
    public int Quatezo_U2D
    {
        get
        {
            int versionValue = version.Quatezo_Z2C();
            switch (versionValue)
            {
                case Rc2Version64:
                    return 64;
                case Rc2Version128:
                    return 128;
            }
            if (versionValue == Rc2Version40)
                return 40;
            throw new CryptographicException("Invalid RC2 key length encountered.");
        }
    }

    public byte[] Quatezo_W2D
    {
        get
        {
            return iv.Quatezo_J1C;
        }
    }

    void Quatezo_GB.Quatezo_CTC(Quatezo_FB tag, bool constructed, int tagNumber)
    {
        Quatezo_JB.Quatezo_B1C(Quatezo_FB.M, tag, constructed);
    }

    /// <summary>
    /// Field 0 is the version and field 1 the IV; any other index gives null.
    /// </summary>
    Quatezo_GB Quatezo_GB.Quatezo_C1C(Quatezo_FB tag, bool constructed, int tagNumber)
    {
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

    void Quatezo_GB.Quatezo_D1C(byte[] data, int offset, int length)
    {
    }

    void Quatezo_GB.Quatezo_I2B()
    {
    }

    /// <summary>
    /// Version and IV are written in that order between the opening and closing calls.
    /// </summary>
    void Quatezo_GB.Quatezo_E1C(Quatezo_LB encoder)
    {
        encoder.Quatezo_N2C();
        encoder.Quatezo_P2C(version, iv);
        encoder.Quatezo_O2C();
    }
}

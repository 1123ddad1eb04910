using System;

/// <summary>
/// Holds one of two choices; the setter and the encoder keep at most one in use, preferring the
/// full name.
/// </summary>
internal class Quatezo_RE : Quatezo_GB
{
    private const int FullNameChoice = 65536;
    private const int RelativeNameChoice = 65537;

    Quatezo_JH fullName;
    Quatezo_DB relativeName;
    Quatezo_GB current;

    /// <summary>
    /// Returns the first value of kind C in the full name, or null when there is no full name or no
    /// such value.
    /// </summary>
    public string Quatezo_K2D
    {
        get
        {
            if (fullName == null)
                return null;

            string[] uris = fullName.Quatezo_H6C(Quatezo_KH.C);
            if (uris.Length == 0)
                return null;
            return uris[0];
        }
        set
        {
            // Clearing the other choice makes the encoder write the full name.
            relativeName = null;
            fullName = new Quatezo_JH();
            fullName.Quatezo_L5C(value, Quatezo_KH.C);
        }
    }

    void Quatezo_GB.Quatezo_CTC(Quatezo_FB tag, bool constructed, int tagNumber)
    {
        Quatezo_JB.Quatezo_B1C(Quatezo_FB.D, tag, constructed);
        // The choice comes from the tag number; the tag passed on is replaced with the kind the
        // chosen child is built for.
        int choice = tagNumber;
        switch (choice)
        {
            case FullNameChoice:
                current = fullName = new Quatezo_JH();
                tag = Quatezo_FB.M;
                break;

            case RelativeNameChoice:
                current = relativeName = new Quatezo_DB();
                tag = Quatezo_FB.L;
                break;

            default:
                // Any other tag number aborts decoding.
                throw new Exception();
        }
        current.Quatezo_CTC(tag, constructed, tagNumber);
    }

    /// <summary>
    /// current is set only by Quatezo_CTC, so these calls must follow it.
    /// </summary>
    Quatezo_GB Quatezo_GB.Quatezo_C1C(Quatezo_FB tag, bool constructed, int tagNumber)
    {
        return current.Quatezo_C1C(tag, constructed, tagNumber);
    }

    void Quatezo_GB.Quatezo_D1C(byte[] data, int offset, int length)
    {
        current.Quatezo_D1C(data, offset, length);
    }

    void Quatezo_GB.Quatezo_I2B()
    {
        current.Quatezo_I2B();
    }

    void Quatezo_GB.Quatezo_E1C(Quatezo_LB encoder)
    {
        if (fullName != null)
        {
            encoder.Quatezo_F1C(0, fullName);
        }
        else
        {
            encoder.Quatezo_F1C(1, relativeName);
        }
    }
}

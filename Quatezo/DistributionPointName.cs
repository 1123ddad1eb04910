/*
 * Holds one of two choices, a full name as GeneralNames or a relative name kept as a raw element;
 * Parse picks the choice from the tag number and sets current, and the later parse calls all go to
 * it. Encode writes whichever is set, preferring the full name.
 */
using System;

internal class DistributionPointName : IAsnSerializable
{
    /// <summary>
    /// 65536 and 65537 are 0x10000 plus 0 and 1, the same offset GeneralNames subtracts, matching
    /// the implicit tags 0 and 1 that Encode writes.
    /// </summary>
    private const int FullNameChoice = 65536;
    private const int RelativeNameChoice = 65537;

    GeneralNames fullName;
    AsnRawElement relativeName;
    IAsnSerializable current;

    /// <summary>
    /// Returns the first value of kind Uri in the full name, or null when there is no full name or no
    /// such value.
    /// </summary>
    public string Uri
    {
        get
        {
            if (fullName == null)
                return null;

            string[] uris = fullName.GetNames(GeneralNameType.Uri);
            if (uris.Length == 0)
                return null;
            return uris[0];
        }
        set
        {
            // Clearing the relative name makes Encode write this full name.
            relativeName = null;
            fullName = new GeneralNames();
            fullName.Add(value, GeneralNameType.Uri);
        }
    }

    void IAsnSerializable.Parse(AsnTag tag, bool constructed, int tagNumber)
    {
        AsnSerializer.CheckTag(AsnTag.Any, tag, constructed);
        int choice = tagNumber;
        switch (choice)
        {
            case FullNameChoice:
                current = fullName = new GeneralNames();
                // The context tag is swapped for the universal tag of the chosen type before the
                // inner element parses; any other choice throws.
                tag = AsnTag.Sequence;
                break;

            case RelativeNameChoice:
                current = relativeName = new AsnRawElement();
                tag = AsnTag.SetOf;
                break;

            default:
                throw new Exception();
        }
        current.Parse(tag, constructed, tagNumber);
    }

    /// <summary>
    /// current is set only by Parse, so these calls must follow it.
    /// </summary>
    IAsnSerializable IAsnSerializable.GetElementToParse(AsnTag tag, bool constructed, int tagNumber)
    {
        return current.GetElementToParse(tag, constructed, tagNumber);
    }

    void IAsnSerializable.Decode(byte[] data, int offset, int length)
    {
        current.Decode(data, offset, length);
    }

    void IAsnSerializable.ProcessElements()
    {
        current.ProcessElements();
    }

    void IAsnSerializable.Encode(AsnEncodingContext encoder)
    {
        if (fullName != null)
        {
            encoder.WriteImplicit(0, fullName);
        }
        else
        {
            encoder.WriteImplicit(1, relativeName);
        }
    }
}

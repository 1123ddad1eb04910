/*
 * Represents PKCS #7 content both as plain objects and as ASN.1 structures. ContentInfo holds a
 * content type OID and bytes. ContentInfoContainer encodes that pair as a SEQUENCE of the OID and
 * an optional explicit [0] octet string, and EncryptedContentInfo does the same for encrypted
 * content together with its encryption algorithm identifier. Both containers are filled during
 * decoding through their IAsnSerializable members, which store each recognised child in a field,
 * check required fields in ProcessElements and write the fields back in Encode.
 * SignatureAlgorithmIdentifierContainer only encodes and wraps EncryptedContentInfo's octet
 * string.
 */
using System;
using System.Security.Cryptography;
using Quatezo.Security.Cryptography.Pkcs;

internal class ContentInfo
{
    private readonly PkcsObjectIdentifier contentType;
    private byte[] content;

    /// <summary>
    /// Defaults the type to the PKCS #7 data OID 1.2.840.113549.1.7.1.
    /// </summary>
    public ContentInfo(byte[] content) : this(new PkcsObjectIdentifier("1.2.840.113549.1.7.1"), content)
    {
    }

    public ContentInfo(PkcsObjectIdentifier contentType, byte[] content)
    {
        if (contentType == null)
        {
            throw new ArgumentNullException("contentType");
        }

        if (content == null)
        {
            throw new ArgumentNullException("content");
        }

        this.contentType = contentType;
        this.content = content;
    }


    public PkcsObjectIdentifier ContentType
    {
        get
        {
            return contentType;
        }
    }

    public byte[] Content
    {
        get
        {
            return content;
        }
    }

    /// <summary>
    /// Replaces the bytes without the null check the constructor applies, so Content can be null
    /// afterwards.
    /// </summary>
    internal void SetContent(byte[] value)
    {
        content = value;
    }
}

internal class ContentInfoContainer : IAsnSerializable
{
    private AsnObjectIdentifier contentType;
    private AsnOctetString content;

    public ContentInfoContainer()
    {
    }

    /// <summary>
    /// A null contentInfo gives a data-typed container with no content, which Encode then writes as
    /// the OID alone; otherwise deep is passed through as the second AsnOctetString argument.
    /// </summary>
    public ContentInfoContainer(ContentInfo contentInfo, bool deep)
    {
        if (contentInfo == null)
        {
            contentType = new AsnObjectIdentifier("1.2.840.113549.1.7.1");
            return;
        }

        contentType = new AsnObjectIdentifier(contentInfo.ContentType);
        if (!deep)
        {
            content = new AsnOctetString(contentInfo.Content, false);
        }
        else
        {
            content = new AsnOctetString(contentInfo.Content, true);
        }
    }

    public AsnObjectIdentifier ContentType
    {
        get
        {
            return contentType;
        }
    }

    public byte[] Content
    {
        get
        {
            if (content == null)
            {
                return null;
            }
            return content.Value;
        }
        // Setting null removes the [0] element from the encoding; any other value is wrapped with
        // false as the second argument, as in a non-deep constructor call.
        set
        {
            if (value == null)
            {
                content = null;
                return;
            }
            content = new AsnOctetString(value, false);
        }
    }

    /// <summary>
    /// The copy shares the same AsnObjectIdentifier instance but gets its own AsnOctetString built
    /// with true, the argument the deep constructor path also uses.
    /// </summary>
    public ContentInfoContainer DeepCopy()
    {
        ContentInfoContainer dest = new ContentInfoContainer();
        dest.contentType = contentType;
        if (content != null)
        {
            dest.content = new AsnOctetString(content.Value, true);
        }
        return dest;
    }
    void IAsnSerializable.Parse(AsnTag antecedent, bool explicitTagging, int tagNumber) // Decode
    {
        AsnSerializer.CheckTag(AsnTag.Sequence, antecedent, explicitTagging);
    }
    /// <summary>
    /// 0 selects the content type; 65536 selects the content, which is read into the content field
    /// through an explicit [0] wrapper; any other number returns null.
    /// </summary>
    IAsnSerializable IAsnSerializable.GetElementToParse(AsnTag antecedent, bool explicitTagging, int tagNumber) // Create child Element
    {
        switch (tagNumber)
        {
            case 0:
                contentType = new AsnObjectIdentifier();
                return this.contentType;

            case 65536:
                content = new AsnOctetString();
                return new AsnExplicitTaggedValue(content, 0);

            default:
                return null;
        }
    }
    void IAsnSerializable.Decode(byte[] buffer, int valueOff, int length)
    {
    }
    /// <summary>
    /// Only the type is required; content stays null when no [0] element was read.
    /// </summary>
    void IAsnSerializable.ProcessElements()
    {
        if (contentType == null)
        {
            throw new CryptographicException("Content info does not contain a type.");
        }
    }
    /// <summary>
    /// Matches decoding: the explicit [0] octet string is written only when content exists.
    /// </summary>
    void IAsnSerializable.Encode(AsnEncodingContext writer)
    {
        if (content == null)
        {
            writer.EncodeValues(contentType);
            return;
        }
        writer.EncodeValues(contentType, new AsnExplicitTaggedValue(content, 0));
    }
}

/// <summary>
/// Encode-only wrapper: Encode writes the held octet string as its only value, and every decoding
/// member throws NotSupportedException.
/// </summary>
internal class SignatureAlgorithmIdentifierContainer : IAsnSerializable
{
    private readonly AsnOctetString seq;

    public SignatureAlgorithmIdentifierContainer(AsnOctetString seq)
    {
        this.seq = seq;
    }

    void IAsnSerializable.Parse(AsnTag antecedent, bool explicitTagging, int tagNumber)
    {
        throw new NotSupportedException();
    }

    IAsnSerializable IAsnSerializable.GetElementToParse(AsnTag antecedent, bool explicitTagging, int tagNumber)
    {
        throw new NotSupportedException();
    }

    void IAsnSerializable.Decode(byte[] buffer, int valueOff, int length)
    {
        throw new NotSupportedException();
    }

    void IAsnSerializable.ProcessElements()
    {
        throw new NotSupportedException();
    }

    void IAsnSerializable.Encode(AsnEncodingContext writer)
    {
        writer.EncodeValues(seq);
    }
}

namespace Quatezo.Security.Cryptography.Pkcs
{
internal class EncryptedContentInfo : IAsnSerializable
{
    private AsnObjectIdentifier contentType;   // Content Type
    private PkcsAlgorithmIdentifier contentEncryptionAlgorithm;   // Content Encryption Algorithm
    private AsnOctetString encryptedContent;    // OPTIONAL Encrypted Contents

    public EncryptedContentInfo() // ctor for decode
    {
    }

    /// <summary>
    /// Takes the type and bytes from contentInfo as given; no encryption happens here, so the bytes
    /// go into the encrypted content octet string unchanged.
    /// </summary>
    public EncryptedContentInfo(ContentInfo contentInfo, PkcsAlgorithmIdentifier cea)
    {
        contentType = new AsnObjectIdentifier(contentInfo.ContentType);
        encryptedContent = new AsnOctetString(contentInfo.Content, false);
        contentEncryptionAlgorithm = cea;
    }

    /// <summary>
    /// Shares the type and algorithm objects with the original and copies only the encrypted
    /// content octet string, rebuilt with true.
    /// </summary>
    public EncryptedContentInfo DeepCopy()
    {
        EncryptedContentInfo dest = new EncryptedContentInfo();
        dest.contentType = contentType;
        dest.contentEncryptionAlgorithm = contentEncryptionAlgorithm;
        if (encryptedContent != null)
        {
            dest.encryptedContent = new AsnOctetString(encryptedContent.Value, true);
        }
        return dest;
    }

    public AsnObjectIdentifier ContentType
    {
        get
        {
            return contentType;
        }
    }

    public PkcsAlgorithmIdentifier ContentEncryptionAlgorithm
    {
        get
        {
            return contentEncryptionAlgorithm;
        }
    }

    public byte[] EncryptedContent
    {
        get
        {
            if (encryptedContent == null)
            {
                return null;
            }
            return encryptedContent.Value;
        }
        set
        {
            encryptedContent = new AsnOctetString(value, false);
        }
    }

    void IAsnSerializable.Parse(AsnTag antecedent, bool explicitTagging, int tagNumber) // Decode
    {
        AsnSerializer.CheckTag(AsnTag.Sequence, antecedent, explicitTagging);
    }
    /// <summary>
    /// Children 0 and 1 are the type and the algorithm; 65536 reads the encrypted content through
    /// an implicit [0] tag that replaces an OCTET STRING.
    /// </summary>
    IAsnSerializable IAsnSerializable.GetElementToParse(AsnTag antecedent, bool explicitTagging, int tagNumber) // Create child Element
    {
        switch (tagNumber)
        {
            case 0:
                contentType = new AsnObjectIdentifier();
                return this.contentType;

            case 1:
                contentEncryptionAlgorithm = new PkcsAlgorithmIdentifier();
                return this.contentEncryptionAlgorithm;

            case 65536:
                encryptedContent = new AsnOctetString();
                return new AsnImplicitTaggedValue(encryptedContent, 0, AsnTag.OctetString);

            default:
                return null;
        }
    }
    void IAsnSerializable.Decode(byte[] buffer, int valueOff, int length)
    {
    }
    /// <summary>
    /// Type and algorithm are required; encrypted content is optional and may stay null.
    /// </summary>
    void IAsnSerializable.ProcessElements()
    {
        if (contentType == null)
        {
            throw new CryptographicException("Content info does not contain a type.");
        }
        if (contentEncryptionAlgorithm == null)
        {
            throw new CryptographicException("Content info does not contain an encryption algorithm.");
        }
    }
    /// <summary>
    /// On encoding, the octet string goes through SignatureAlgorithmIdentifierContainer under
    /// implicit [0] with AsnTag.Sequence, and it is left out when null.
    /// </summary>
    void IAsnSerializable.Encode(AsnEncodingContext writer)
    {
        if (encryptedContent == null)
        {
            writer.EncodeValues(contentType, contentEncryptionAlgorithm);
            return;
        }
        writer.EncodeValues(contentType, contentEncryptionAlgorithm, new AsnImplicitTaggedValue(new SignatureAlgorithmIdentifierContainer(encryptedContent), 0, AsnTag.Sequence));
    }

    /// <summary>
    /// Key size in bits comes from the key length: a 16-byte cek requests 128 bits and a 32-byte
    /// cek requests 256. A null result from the algorithm identifier raises an exception naming its
    /// OID; otherwise the key is set to cek.
    /// </summary>
    internal SymmetricAlgorithm CreateSymmetricAlgorithm(byte[] cek)
    {
        SymmetricAlgorithm algorithm = contentEncryptionAlgorithm.CreateSymmetricAlgorithm(cek.Length * 8);
        if (algorithm == null)
        {
            throw new CryptographicException(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Unsupported encryption algorithm ({0}).", contentEncryptionAlgorithm.Oid));
        }
        algorithm.Key = cek;
        return algorithm;
    }
}
}

using System;
using System.Security.Cryptography;
using Quatezo.Security.Cryptography.Pkcs;

internal class ContentInfo
{
    private readonly Quatezo_GE contentType;
    private byte[] content;

    public ContentInfo(byte[] content) : this(new Quatezo_GE("1.2.840.113549.1.7.1"), content)
    {
    }

    public ContentInfo(Quatezo_GE contentType, byte[] content)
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


    public Quatezo_GE ContentType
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

    internal void SetContent(byte[] value)
    {
        content = value;
    }

    public Quatezo_GE Quatezo_M6D => ContentType;

    public byte[] Quatezo_L6D => Content;
}

internal class ContentInfoContainer : Quatezo_GB
{
    private Quatezo_RG contentType;
    private Quatezo_RB content;

    public ContentInfoContainer()
    {
    }

    public ContentInfoContainer(ContentInfo contentInfo, bool deep)
    {
        if (contentInfo == null)
        {
            contentType = new Quatezo_RG("1.2.840.113549.1.7.1");
            return;
        }

        contentType = new Quatezo_RG(contentInfo.ContentType);
        if (!deep)
        {
            content = new Quatezo_RB(contentInfo.Content, false);
        }
        else
        {
            content = new Quatezo_RB(contentInfo.Content, true);
        }
    }

    public Quatezo_RG ContentType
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
            return content.Quatezo_J1C;
        }
        set
        {
            if (value == null)
            {
                content = null;
                return;
            }
            content = new Quatezo_RB(value, false);
        }
    }

    public Quatezo_RG Quatezo_M6D => ContentType;

    public byte[] Quatezo_L6D
    {
        get { return Content; }
        set { Content = value; }
    }

    public ContentInfoContainer Quatezo_K1C() => DeepCopy();

    public ContentInfoContainer DeepCopy()
    {
        ContentInfoContainer dest = new ContentInfoContainer();
        dest.contentType = contentType;
        if (content != null)
        {
            dest.content = new Quatezo_RB(content.Quatezo_J1C, true);
        }
        return dest;
    }
    void Quatezo_GB.Quatezo_CTC(Quatezo_FB antecedent, bool explicitTagging, int tagNumber) // Decode
    {
        Quatezo_JB.Quatezo_B1C(Quatezo_FB.M, antecedent, explicitTagging);
    }
    Quatezo_GB Quatezo_GB.Quatezo_C1C(Quatezo_FB antecedent, bool explicitTagging, int tagNumber) // Create child Element
    {
        switch (tagNumber)
        {
            case 0:
                contentType = new Quatezo_RG();
                return this.contentType;

            case 65536:
                content = new Quatezo_RB();
                return new Quatezo_CB(content, 0);

            default:
                return null;
        }
    }
    void Quatezo_GB.Quatezo_D1C(byte[] buffer, int valueOff, int length)
    {
    }
    void Quatezo_GB.Quatezo_I2B()
    {
        if (contentType == null)
        {
            throw new CryptographicException("Content info does not contain a type.");
        }
    }
    void Quatezo_GB.Quatezo_E1C(Quatezo_LB writer)
    {
        if (content == null)
        {
            writer.Quatezo_P2C(contentType);
            return;
        }
        writer.Quatezo_P2C(contentType, new Quatezo_CB(content, 0));
    }
}

internal class SignatureAlgorithmIdentifierContainer : Quatezo_GB
{
    private readonly Quatezo_RB seq;

    public SignatureAlgorithmIdentifierContainer(Quatezo_RB seq)
    {
        this.seq = seq;
    }

    void Quatezo_GB.Quatezo_CTC(Quatezo_FB antecedent, bool explicitTagging, int tagNumber)
    {
        throw new NotSupportedException();
    }

    Quatezo_GB Quatezo_GB.Quatezo_C1C(Quatezo_FB antecedent, bool explicitTagging, int tagNumber)
    {
        throw new NotSupportedException();
    }

    void Quatezo_GB.Quatezo_D1C(byte[] buffer, int valueOff, int length)
    {
        throw new NotSupportedException();
    }

    void Quatezo_GB.Quatezo_I2B()
    {
        throw new NotSupportedException();
    }

    void Quatezo_GB.Quatezo_E1C(Quatezo_LB writer)
    {
        writer.Quatezo_P2C(seq);
    }
}

namespace Quatezo.Security.Cryptography.Pkcs
{
internal class Quatezo_PF : Quatezo_GB
{
    private Quatezo_RG contentType;   // Content Type
    private Quatezo_SE contentEncryptionAlgorithm;   // Content Encryption Algorithm
    private Quatezo_RB encryptedContent;    // OPTIONAL Encrypted Contents

    public Quatezo_PF() // ctor for decode
    {
    }

    public Quatezo_PF(ContentInfo contentInfo, Quatezo_SE cea)
    {
        contentType = new Quatezo_RG(contentInfo.ContentType);
        encryptedContent = new Quatezo_RB(contentInfo.Content, false);
        contentEncryptionAlgorithm = cea;
    }

    public Quatezo_PF DeepCopy()
    {
        Quatezo_PF dest = new Quatezo_PF();
        dest.contentType = contentType;
        dest.contentEncryptionAlgorithm = contentEncryptionAlgorithm;
        if (encryptedContent != null)
        {
            dest.encryptedContent = new Quatezo_RB(encryptedContent.Quatezo_J1C, true);
        }
        return dest;
    }

    public Quatezo_RG Quatezo_M6D => ContentType;

    public byte[] Quatezo_L6D
    {
        get { return EncryptedContent; }
        set { EncryptedContent = value; }
    }

    public Quatezo_SE Quatezo_ZOD => ContentEncryptionAlgorithm;

    public Quatezo_PF Quatezo_K1C() => DeepCopy();

    internal SymmetricAlgorithm Quatezo_S2D(byte[] key) => CreateSymmetricAlgorithm(key);

    public Quatezo_RG ContentType
    {
        get
        {
            return contentType;
        }
    }

    public Quatezo_SE ContentEncryptionAlgorithm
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
            return encryptedContent.Quatezo_J1C;
        }
        set
        {
            encryptedContent = new Quatezo_RB(value, false);
        }
    }

    void Quatezo_GB.Quatezo_CTC(Quatezo_FB antecedent, bool explicitTagging, int tagNumber) // Decode
    {
        Quatezo_JB.Quatezo_B1C(Quatezo_FB.M, antecedent, explicitTagging);
    }
    Quatezo_GB Quatezo_GB.Quatezo_C1C(Quatezo_FB antecedent, bool explicitTagging, int tagNumber) // Create child Element
    {
        switch (tagNumber)
        {
            case 0:
                contentType = new Quatezo_RG();
                return this.contentType;

            case 1:
                contentEncryptionAlgorithm = new Quatezo_SE();
                return this.contentEncryptionAlgorithm;

            case 65536:
                encryptedContent = new Quatezo_RB();
                return new Quatezo_BB(encryptedContent, 0, Quatezo_FB.H);

            default:
                return null;
        }
    }
    void Quatezo_GB.Quatezo_D1C(byte[] buffer, int valueOff, int length)
    {
    }
    void Quatezo_GB.Quatezo_I2B()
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
    void Quatezo_GB.Quatezo_E1C(Quatezo_LB writer)
    {
        if (encryptedContent == null)
        {
            writer.Quatezo_P2C(contentType, contentEncryptionAlgorithm);
            return;
        }
        writer.Quatezo_P2C(contentType, contentEncryptionAlgorithm, new Quatezo_BB(new SignatureAlgorithmIdentifierContainer(encryptedContent), 0, Quatezo_FB.M));
    }

    internal SymmetricAlgorithm CreateSymmetricAlgorithm(byte[] cek)
    {
        SymmetricAlgorithm algorithm = contentEncryptionAlgorithm.Quatezo_S2D(cek.Length * 8);
        if (algorithm == null)
        {
            throw new CryptographicException(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Unsupported encryption algorithm ({0}).", contentEncryptionAlgorithm.Quatezo_U4C));
        }
        algorithm.Key = cek;
        return algorithm;
    }
}
}

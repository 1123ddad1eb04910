/*
 * Parses a PKCS #10 certification request from DER or Base-64 text, checks its signature with the
 * request's own public key and compares its subject name. The constructor turns text into DER if
 * needed and passes the bytes to AsnSerializer.Deserialize with this object as target.
 * GetElementToParse keeps the three top-level children in fields, and ProcessElements checks they
 * are present and decodes the request info into reqInfo. Verify, PublicKey, Attributes, Algorithm
 * and GetSubjectAltNames all read state set by that parse, and Encode writes the same three
 * children back in order.
 */
using Quatezo.Security.Cryptography.Pkcs;
using System;
using System.Security.Cryptography;
using Quatezo.Security;
using Quatezo.Security.Certificates;
using Quatezo.Security.Cms;

internal class Pkcs10CertificationRequest : IAsnSerializable
{
    /// <summary>
    /// Raw request info element: Verify passes its Value to VerifyData as the signed data, and
    /// ProcessElements decodes that same Value into reqInfo.
    /// </summary>
    private AsnRawElement certificationRequestInfoSeq;
    private PkcsAlgorithmIdentifier signatureAlgorithm;
    private AsnBitString signature;
    private SubjectInfoRequest reqInfo;
    private DistinguishedName algorithm;
    public Pkcs10CertificationRequest(byte[] request)
    {
        if (request == null)
        {
            throw new ArgumentNullException("request");
        }
        if (request.Length == 0)
        {
            throw new ArgumentException("No data.", "request");
        }
        // 48 is 0x30, the DER SEQUENCE tag that opens a binary request; any other first byte means
        // the input is treated as Base-64 text between BEGIN and END lines.
        if (request[0] != 48)
        {
            request = ReadBase64Request(request);
        }
        AsnSerializer.Deserialize(this, request);
    }
    private static byte[] ReadBase64Request(byte[] data)
    {
        // Base-64 encoded PKCS #10 requests are of the form
        // -----BEGIN NEW CERTIFICATE REQUEST-----
        // [certificate request BER]
        // -----END NEW CERTIFICATE REQUEST-----
        // Base-64 encoded PKCS #10 requests are of the form
        // -----BEGIN CERTIFICATE REQUEST-----
        // [certificate request BER]
        // -----END CERTIFICATE REQUEST-----

        for (int i = 0; i < data.Length; i++)
        {
            // Rejecting every byte of 127 or more keeps the ASCII decoding below free of replaced
            // characters, so non-text input fails here with a CryptographicException.
            if (data[i] >= 127)
            {
                throw new CryptographicException("Invalid certification request format.");
            }
        }
        string str = System.Text.Encoding.ASCII.GetString(data, 0, data.Length);
        str = str.Trim();
        // Folding the NEW variant into the plain label lets one header and footer pair accept both
        // forms described above.
        str = str.Replace("NEW CERTIFICATE REQUEST", "CERTIFICATE REQUEST");
        string header = "-----BEGIN CERTIFICATE REQUEST-----";
        string footer = "-----END CERTIFICATE REQUEST-----";
        if (!str.StartsWith(header, StringComparison.Ordinal))
        {
            throw new CryptographicException("Invalid certification request format.");
        }
        if (!str.EndsWith(footer, StringComparison.Ordinal))
        {
            throw new CryptographicException("Invalid certification request format.");
        }
        // Keeps only the text between the markers: a trimmed 100-character string gives
        // Substring(35, 100 - 35 - 33), which is 32 characters; Convert.FromBase64String ignores
        // the line breaks left inside.
        str = str.Substring(header.Length, str.Length - header.Length - footer.Length);
        try
        {
            return Convert.FromBase64String(str);
        }
        catch (FormatException exception)
        {
            // A malformed Base-64 body is rethrown as a CryptographicException with the
            // FormatException as inner exception, so bad input surfaces as a single exception
            // type.
            throw new CryptographicException("Invalid Base-64 encoding of a certification request.", exception);
        }
    }
    /// <summary>
    /// Returns true only when the signature over the raw request info checks out and the subject's
    /// ToString equals that of expected. A failed signature returns false before the subject is
    /// compared, and an unsupported hash or key algorithm throws.
    /// </summary>
    public bool Verify(DistinguishedName expected)
    {
        System.Security.Cryptography.HashAlgorithm hash;
        // The hash follows the signature algorithm identifier: MD5 and SHA-1 come from the
        // framework factories, and the SHA-2 sizes come from CryptoFactory.CreateFromName with
        // true as the second argument.
        switch (signatureAlgorithm.GetHashAlgorithm())
        {
            case HashAlgorithmType.MD5:
                hash = MD5.Create();
                break;

            case HashAlgorithmType.SHA1:
                hash = SHA1.Create();
                break;

            case HashAlgorithmType.SHA256:
                hash = (HashAlgorithm)CryptoFactory.CreateFromName("SHA256", true);
                break;

            case HashAlgorithmType.SHA384:
                hash = (HashAlgorithm)CryptoFactory.CreateFromName("SHA384", true);
                break;

            case HashAlgorithmType.SHA512:
                hash = (HashAlgorithm)CryptoFactory.CreateFromName("SHA512", true);
                break;

            default:
                throw new CryptographicException("Unsupported hash algorithm.");
        }

        switch (signatureAlgorithm.GetKeyAlgorithm())
        {
            case KeyAlgorithm.Rsa:
                RSAParameters rsaParameters = reqInfo.PublicKeyInfo.GetRsaParameters();
                // With SecuritySettings.FipsAlgorithmsOnly set, RSACryptoServiceProvider verifies
                // in place of ManagedRsa; both receive the same parameters, data, hash and
                // signature.
                if (!SecuritySettings.FipsAlgorithmsOnly)
                {
                    ManagedRsa rsa = new ManagedRsa();
                    rsa.ImportParameters(rsaParameters);
                    if (!rsa.VerifyData(certificationRequestInfoSeq.Value, hash, signature.Value))
                    {
                        return false;
                    }
                }
                else
                {
                    RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
                    rsa.ImportParameters(rsaParameters);
                    if (!rsa.VerifyData(certificationRequestInfoSeq.Value, hash, signature.Value))
                    {
                        return false;
                    }
                }
                break;

            case KeyAlgorithm.Dsa:
                DSAParameters dsaParameters = reqInfo.PublicKeyInfo.GetDsaParameters();
                if (!SecuritySettings.FipsAlgorithmsOnly)
                {
                    ManagedDsa dsa = new ManagedDsa();
                    dsa.ImportParameters(dsaParameters);
                    if (!dsa.VerifyData(certificationRequestInfoSeq.Value, hash, signature.Value))
                    {
                        return false;
                    }
                }
                else
                {
                    DSACryptoServiceProvider dsa = new DSACryptoServiceProvider();
                    dsa.ImportParameters(dsaParameters);
                    if (!dsa.VerifyData(certificationRequestInfoSeq.Value, signature.Value))
                    {
                        return false;
                    }
                }
                break;

            default:
                throw new CryptographicException("Unsupported signature algorithm.");
        }

        // Names are compared by their string forms, so they match only when both ToString outputs
        // are identical character for character.
        if (reqInfo.Subject.ToString() != expected.ToString())
        {
            return false;
        }
        return true;
    }

    public SubjectPublicKeyInfo PublicKey
    {
        get
        {
            return reqInfo.PublicKeyInfo;
        }
    }

    public DistinguishedName Algorithm
    {
        get
        {
            return algorithm;
        }
    }

    public string[] GetSubjectAltNames()
    {
        CertificateExtension extension = null;

        foreach (SignerAttribute extAttr in reqInfo.Attributes)
        {
            if (extAttr.Oid.Value == "1.2.840.113549.1.9.14" &&
                extAttr.Values.Count > 0)
            {
                byte[] bytes = extAttr.Values[0];
                CertificateExtensions extensions = new CertificateExtensions(bytes);

                for (int i = 0; i < extensions.Count; i++)
                {
                    if (extensions[i].Oid == "2.5.29.17")
                    {
                        extension = extensions[i];
                        break;
                    }
                }

                // Leaves the outer loop at the first match; an extension request without a SAN
                // extension lets the search go on to later attributes.
                if (extension != null)
                {
                    break;
                }
            }
        }

        if (extension == null)
        {
            return null;
        }

        GeneralNames altNames = new GeneralNames();
        AsnSerializer.Deserialize(altNames, extension.Value);
        System.Collections.ArrayList namesList = new System.Collections.ArrayList();
        foreach (string str in altNames.GetNames(GeneralNameType.DnsName))
        {
            namesList.Add(str);
        }
        // Returns null rather than an empty array, both when no SAN extension exists and when it
        // has no DNS names, so callers must test for null.
        if (namesList.Count == 0)
        {
            return null;
        }
        return (string[])namesList.ToArray(typeof(string));
    }

    public SetOfSignerAttributes Attributes
    {
        get
        {
            return reqInfo.Attributes;
        }
    }
    void IAsnSerializable.Parse(AsnTag antecedent, bool explicitTagging, int tagNumber) // Decode
    {
        AsnSerializer.CheckTag(AsnTag.Sequence, antecedent, explicitTagging);
    }
    /// <summary>
    /// tagNumber 0 keeps the request info as a raw element, 1 the signature algorithm and 2 the
    /// signature bit string; any other number gets null.
    /// </summary>
    IAsnSerializable IAsnSerializable.GetElementToParse(AsnTag antecedent, bool explicitTagging, int tagNumber) // Create child Element
    {
        switch (tagNumber)
        {
            case 0:
                certificationRequestInfoSeq = new AsnRawElement();
                return certificationRequestInfoSeq;

            case 1:
                signatureAlgorithm = new PkcsAlgorithmIdentifier();
                return signatureAlgorithm;

            case 2:
                signature = new AsnBitString();
                return signature;

            default:
                return null;
        }
    }
    void IAsnSerializable.Decode(byte[] buffer, int valueOff, int length)
    {
    }
    /// <summary>
    /// Throws for each missing part, then parses the raw request info into a SubjectInfoRequest.
    /// This must complete before Verify or any accessor reads reqInfo.
    /// </summary>
    void IAsnSerializable.ProcessElements()
    {
        if (certificationRequestInfoSeq == null)
        {
            throw new CryptographicException("Certificate request info not found in certification request.");
        }

        if (signatureAlgorithm == null)
        {
            throw new CryptographicException("Signature algorithm not found in certification request.");
        }

        if (signature == null)
        {
            throw new CryptographicException("Signature not found in certification request.");
        }

        // Parse the certification request info
        reqInfo = new SubjectInfoRequest();
        AsnSerializer.Deserialize(reqInfo, certificationRequestInfoSeq.Value);

        algorithm = reqInfo.Subject.WithoutUnstructuredName();
    }

    void IAsnSerializable.Encode(AsnEncodingContext writer)
    {
        writer.EncodeValues(certificationRequestInfoSeq, signatureAlgorithm, signature);
    }
}

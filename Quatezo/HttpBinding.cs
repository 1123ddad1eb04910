/*
 * Encodes and decodes SAML messages for the HTTP-Redirect binding. An XML element is turned into
 * UTF-8, raw-deflated and base64-encoded into a query parameter, optionally followed by SigAlg and
 * a Signature over the parameters built so far. On the way out, CreateQueryParameters calls
 * DeflateMessage and then GenerateSignature, which picks a hash through GetHashAlgorithm. On the
 * way in, ParseQueryString calls InflateMessage. When both a Signature value and a key are
 * present, it then runs CheckSignatureAlgorithm and CheckSignature, which rebuilds the signed
 * string and passes it to RedirectBindingVerifySignature. The class keeps no state between calls.
 */
using System;
using System.Text;
using System.Xml;
using System.Security.Cryptography;
using System.IO;
using System.IO.Compression;
using System.Collections.Specialized;
using Quatezo.Diagnostics;
using Quatezo.Saml;

internal static class HttpBinding
{
    /// <summary>
    /// Serializes the element with OuterXml, compresses the UTF-8 bytes with DeflateStream and
    /// returns them as standard base64. DeflateStream writes raw deflate data with no zlib header
    /// or checksum. The result is not URL-encoded here.
    /// </summary>
    private static string DeflateMessage(XmlElement xmlElement)
    {
        string xml = xmlElement.OuterXml;

        if (XTrace.HasListeners()) { Support.TraceMessage("SAML message to encode: " + xml); }

        // http://www.ietf.org/rfc/rfc1951.txt
        byte[] uncompressed = Encoding.UTF8.GetBytes(xml);
        using (MemoryStream memoryStream = new MemoryStream())
        {
            // The deflate stream must be disposed before ToArray is read, because disposal flushes
            // the last compressed block. MemoryStream.ToArray still returns the data after that
            // disposal closes the memory stream.
            using (DeflateStream deflateStream = new DeflateStream(memoryStream, CompressionMode.Compress))
            {
                deflateStream.Write(uncompressed, 0, uncompressed.Length);
            }

            string encoded = Convert.ToBase64String(memoryStream.ToArray());

            if (XTrace.HasListeners()) { Support.TraceMessage("Encoded message: " + encoded); }

            return encoded;
        }
    }

    /// <summary>
    /// Maps an XML-DSig signature algorithm URI to the hash object that RSACryptoServiceProvider
    /// needs. With no URI, one is derived from the key type, using the same defaults as
    /// CreateQueryParameters. Any other key type or URI raises SamlException.
    /// </summary>
    private static HashAlgorithm GetHashAlgorithm(AsymmetricAlgorithm key, string signatureAlgorithm)
    {
        if (string.IsNullOrEmpty(signatureAlgorithm))
        {
            if (key is DSACryptoServiceProvider)
            {
                signatureAlgorithm = "http://www.w3.org/2000/09/xmldsig#dsa-sha1";
            }
            else if (key is RSACryptoServiceProvider)
            {
                signatureAlgorithm = "http://www.w3.org/2000/09/xmldsig#rsa-sha1";
            }
            else
            {
                throw new SamlException("The key type is not supported: " + key.GetType().FullName);
            }
        }

        if (XTrace.HasListeners()) { Support.TraceMessage(string.Format("Signature algorithm: {0}", signatureAlgorithm)); }

        // rsa-sha1 gives SHA-1 and rsa-sha256 gives SHA-256. The DSA branches of GenerateSignature
        // and RedirectBindingVerifySignature never call this method, because
        // DSACryptoServiceProvider hashes with SHA-1 itself.
        switch (signatureAlgorithm)
        {
            case "http://www.w3.org/2000/09/xmldsig#rsa-sha1":
                return new SHA1CryptoServiceProvider();

            case "http://www.w3.org/2000/09/xmldsig#dsa-sha1":
                return null;

            case "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256":
                return new SHA256Managed();

            default:
                throw new SamlException("The signature algorithm is not supported: " + signatureAlgorithm);
        }
    }

    /// <summary>
    /// Signs the bytes with the private key. A DSA key signs directly, and an RSA key signs with
    /// the hash chosen from signatureAlgorithm. The raw signature bytes are returned for the caller
    /// to base64-encode.
    /// </summary>
    private static byte[] GenerateSignature(AsymmetricAlgorithm key, string signatureAlgorithm, byte[] data)
    {
        try
        {
            if (XTrace.HasListeners()) { Support.TraceMessage("Data to generate signature: ", data); }

            if (key is DSACryptoServiceProvider)
            {
                return ((DSACryptoServiceProvider)key).SignData(data);
            }

            if (key is RSACryptoServiceProvider)
            {
                return ((RSACryptoServiceProvider)key).SignData(data, GetHashAlgorithm(key, signatureAlgorithm));
            }

            throw new SamlException(SamlExceptionStatus.KeyTypeIsNotSupported, key.GetType().FullName);
        }
        catch (Exception e)
        {
            // Every failure, including the unsupported-key SamlException above and any from
            // GetHashAlgorithm, reaches the caller wrapped as FailedToGenerateXmlSignature.
            throw new SamlException(e, SamlExceptionStatus.FailedToGenerateXmlSignature);
        }
    }

    /// <summary>
    /// Generates the query parameters of a message conformant to the HTTP-Redirect binding.
    /// </summary>
    /// <param name="parameterName">The name of the parameter containing the SAML request.</param>
    /// <param name="samlRequest">The SAML request</param>
    /// <param name="relayState">The relay state or null</param>
    /// <param name="key">
    /// The private key or null. Currently we support <see cref="DSACryptoServiceProvider"/> and <see cref="RSACryptoServiceProvider"/>.
    /// </param>
    /// <param name="signatureAlgorithm">
    /// The signature algorithm or null, in which case it is derived from the type of the key:
    /// - dsa-sha1: http://www.w3.org/2000/09/xmldsig#dsa-sha1
    /// - rsa-sha1: http://www.w3.org/2000/09/xmldsig#rsa-sha1
    /// - rsa-sha256: http://www.w3.org/2001/04/xmldsig-more#rsa-sha256
    /// </param>
    /// <returns>A NameValueCollection with the encoded SAML request, relay state and signature and signature algorithm if a key has 
    /// been specified.</returns>
    public static NameValueCollection CreateQueryParameters(string parameterName, XmlElement samlRequest, string relayState, AsymmetricAlgorithm key, string signatureAlgorithm)
    {
        // The message, RelayState and SigAlg must be in the collection before signing, because the
        // signed bytes are the query string built from exactly these entries. CheckSignature
        // rebuilds them in the same order.
        NameValueCollection parameters = new NameValueCollection();

        parameters.Add(parameterName, DeflateMessage(samlRequest));

        // An empty relay state is treated like null and left out, so it is not signed either.
        if (!string.IsNullOrEmpty(relayState))
        {
            parameters.Add("RelayState", relayState);
        }

        if (key != null)
        {
            // The default is picked here so that the URI placed in SigAlg, which is signed,
            // matches the algorithm used. For example, an RSA key with no algorithm produces
            // SigAlg rsa-sha1 and a SHA-1 signature.
            if (string.IsNullOrEmpty(signatureAlgorithm))
            {
                if (key is DSACryptoServiceProvider)
                {
                    signatureAlgorithm = "http://www.w3.org/2000/09/xmldsig#dsa-sha1";
                }
                else if (key is RSACryptoServiceProvider)
                {
                    signatureAlgorithm = "http://www.w3.org/2000/09/xmldsig#rsa-sha1";
                }
                else
                {
                    throw new SamlException(SamlExceptionStatus.KeyTypeIsNotSupported, key.GetType().FullName);
                }
            }

            parameters.Add("SigAlg", signatureAlgorithm);
            // At this point the collection holds only the message, the optional RelayState and
            // SigAlg, so Signature is never part of its own input.
            byte[] signature = GenerateSignature(key, signatureAlgorithm, Encoding.UTF8.GetBytes(Support.ConstructQueryString(parameters)));
            parameters.Add("Signature", Convert.ToBase64String(signature));
        }

        if (XTrace.HasListeners()) { Support.TraceMessage("HTTP redirect query string: " + parameters); }

        return parameters;
    }

    /// <summary>
    /// Reverses DeflateMessage: base64-decodes the value, inflates the raw deflate data and loads
    /// the UTF-8 text into a new XmlDocument, returning its root element. Bad base64 is wrapped as
    /// FailedToConvertHttpRedirectEncodedMessage. Errors from inflating or from LoadXml are not
    /// wrapped here.
    /// </summary>
    private static XmlElement InflateMessage(string encodedMessage)
    {
        if (XTrace.HasListeners()) { Support.TraceMessage("SAML message to decode: " + encodedMessage); }

        // http://www.ietf.org/rfc/rfc1951.txt
        byte[] compressed;
        try
        {
            compressed = Convert.FromBase64String(encodedMessage);
        }
        catch (Exception e)
        {
            throw new SamlException(e, SamlExceptionStatus.FailedToConvertHttpRedirectEncodedMessage);
        }

        // The inflated size is not known in advance, so the data is read in chunks of up to 1024
        // bytes. A Read may return fewer bytes than asked, and only a return of 0 ends the loop.
        byte[] buffer = new byte[1024];
        using (MemoryStream memoryStream = new MemoryStream())
        {
            using (MemoryStream compressedMemoryStream = new MemoryStream(compressed))
            {
                using (DeflateStream deflateStream = new DeflateStream(compressedMemoryStream, CompressionMode.Decompress))
                {
                    while (true)
                    {
                        int size = deflateStream.Read(buffer, 0, buffer.Length);
                        if (size == 0)
                        {
                            break;
                        }
                        memoryStream.Write(buffer, 0, size);
                    }
                }
            }

            byte[] uncompressed = memoryStream.ToArray();

            string xml = Encoding.UTF8.GetString(uncompressed);

            if (XTrace.HasListeners()) { Support.TraceMessage("Decoded SAML message: " + xml); }

            XmlDocument xmlDocument = new XmlDocument();
            // With no resolver, external resources referenced by the received XML are not fetched
            // while it loads.
            xmlDocument.XmlResolver = null;

            // We need to preserve the whitespaces in order not to break the signature verification.
            xmlDocument.PreserveWhitespace = true;

            xmlDocument.LoadXml(xml);

            return xmlDocument.DocumentElement;
        }
    }

    /// <summary>
    /// Requires a SigAlg value that fits the supplied key: both RSA URIs need an
    /// RSACryptoServiceProvider and dsa-sha1 needs a DSACryptoServiceProvider. A missing or unknown
    /// URI raises SamlException, so the message is rejected rather than returned.
    /// </summary>
    private static void CheckSignatureAlgorithm(string signatureAlgorithm, AsymmetricAlgorithm key)
    {
        if (XTrace.HasListeners()) { Support.TraceMessage("CheckSignatureAlgorithm - Signature algorithm: " + signatureAlgorithm); }
        if (string.IsNullOrEmpty(signatureAlgorithm))
        {
            throw new SamlException(SamlExceptionStatus.MissingSignatureAlgorithm);
        }

        switch (signatureAlgorithm)
        {
            case "http://www.w3.org/2000/09/xmldsig#rsa-sha1":
                if (!(key is RSACryptoServiceProvider))
                {
                    throw new SamlException("The key type does not match the signature algorithm");
                }
                break;

            case "http://www.w3.org/2000/09/xmldsig#dsa-sha1":
                if (!(key is DSACryptoServiceProvider))
                {
                    throw new SamlException(SamlExceptionStatus.KeyTypeDoesNotMatchTheSignatureAlgorithm);
                }
                break;

            case "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256":
                if (!(key is RSACryptoServiceProvider))
                {
                    throw new SamlException("The key type does not match the signature algorithm");
                }
                break;

            default:
                throw new SamlException(SamlExceptionStatus.SignatureAlgorithmIsNotSupported);
        }
    }

    /// <summary>
    /// Checks the raw signature against the signed bytes with the public key, using
    /// GetHashAlgorithm's hash for RSA. Returns false on a mismatch. A SamlException passes through
    /// unchanged, and any other exception is wrapped as FailedToVerifyTheXmlSignature.
    /// </summary>
    private static bool RedirectBindingVerifySignature(AsymmetricAlgorithm key, byte[] signedData, byte[] signature, string signatureAlgorithm)
    {
        try
        {
            if (XTrace.HasListeners())
            {
                Support.TraceMessage("RedirectBindingVerifySignature - Verifying signature");
                Support.TraceMessage("Signed data:", signedData);
                Support.TraceMessage("Signature:", signature);
            }

            bool result;
            if (key is DSACryptoServiceProvider)
            {
                result = ((DSACryptoServiceProvider)key).VerifyData(signedData, signature);
            }
            else if (key is RSACryptoServiceProvider)
            {
                result = ((RSACryptoServiceProvider)key).VerifyData(signedData, GetHashAlgorithm(key, signatureAlgorithm), signature);
            }
            else
            {
                throw new SamlException(SamlExceptionStatus.KeyTypeIsNotSupported);
            }

            if (XTrace.HasListeners()) { Support.TraceMessage("RedirectBindingVerifySignature - Signature verification result: " + result); }
            return result;
        }
        catch (SamlException)
        {
            throw;
        }
        catch (Exception e)
        {
            throw new SamlException(e, SamlExceptionStatus.FailedToVerifyTheXmlSignature);
        }
    }

    /// <summary>
    /// Decodes the base64 signature, rebuilds the string the sender signed from the received query
    /// string, and verifies it. A false result becomes a SamlException, so a normal return means
    /// the signature matched.
    /// </summary>
    private static void CheckSignature(string queryString, string signature, string parameterName, AsymmetricAlgorithm key, string signatureAlgorithm)
    {
        byte[] signatureBytes;
        try
        {
            signatureBytes = Convert.FromBase64String(signature);
        }
        catch (Exception e)
        {
            throw new SamlException(e, SamlExceptionStatus.FailedToConvertHttpRedirectSignature);
        }

        NameValueCollection queryParameters = Support.ParseQueryString(queryString, false);

        // The signature must be calculated on the URL-encoded SAML request, RelayState and SigAlg parameters. 
        NameValueCollection dataToVerify = new NameValueCollection();
        // The order is fixed as message parameter, RelayState, SigAlg, the order
        // CreateQueryParameters uses. Other query parameters, Signature included, are not part of
        // the signed data.
        dataToVerify.Add(parameterName, queryParameters[parameterName]);
        // RelayState is part of the signed data only when the query string carries it.
        if (queryParameters["RelayState"] != null)
        {
            dataToVerify.Add("RelayState", queryParameters["RelayState"]);
        }
        dataToVerify.Add("SigAlg", queryParameters["SigAlg"]);

        string dataToVerifyString = Support.ConstructQueryString(dataToVerify, false);
        if (XTrace.HasListeners()) { Support.TraceMessage("CheckSignature - Signed data: " + dataToVerifyString); }

        byte[] data = Encoding.UTF8.GetBytes(dataToVerifyString);

        if (!RedirectBindingVerifySignature(key, data, signatureBytes, signatureAlgorithm))
        {
            throw new SamlException(SamlExceptionStatus.FailedToVerifyTheXmlSignature);
        }

        Support.TraceMessage("CheckSignature - HTTP redirect signature verified successfully.");
    }

    /// <summary>
    /// Parses the specified HTTP query string according to the HTTP-Redirect binding.
    /// </summary>
    /// <param name="queryString">The query string to parse</param>
    /// <param name="parameterName">The name of the parameter containing the SAML request</param>
    /// <param name="key">The public key or null. If a key is specified and the message is signed, the signature will be verified.</param>
    /// <param name="relayState">The relay state or null if none was present in the query string.</param>
    /// <param name="signedSignatureAlgorithm">
    /// The signature algorithm set in the query string or null.
    /// - dsa-sha1: http://www.w3.org/2000/09/xmldsig#dsa-sha1
    /// - rsa-sha1: http://www.w3.org/2000/09/xmldsig#rsa-sha1
    /// - rsa-sha256: http://www.w3.org/2001/04/xmldsig-more#rsa-sha256
    /// </param>
    /// <param name="signedQueryString">The signature in the query string or null</param>
    /// <returns>The SAML request</returns>
    public static XmlElement ParseQueryString(string queryString, string parameterName, AsymmetricAlgorithm key, out string relayState, out string signedSignatureAlgorithm, out string signedQueryString)
    {
        // Decodes a received HTTP-Redirect query string. The named parameter is required and is
        // inflated into XML; RelayState, SigAlg and Signature go to the out parameters as found,
        // or null when absent. The signature is checked only when a Signature value is present and
        // a key is given; otherwise the message is returned without any check.
        NameValueCollection queryParameters = Support.ParseQueryString(queryString);

        string samlMessage = queryParameters[parameterName];
        if (string.IsNullOrEmpty(samlMessage))
        {
            throw new SamlException(SamlExceptionStatus.QueryStringIsMissingMessageParameter, parameterName);
        }

        // The message is inflated before any signature check, so malformed content fails first
        // even on a signed request.
        XmlElement samlMessageAsXmlElement = InflateMessage(samlMessage);

        relayState = queryParameters["RelayState"];
        if (XTrace.HasListeners()) { Support.TraceMessage("ParseQueryString - Relay state: " + relayState); }

        signedSignatureAlgorithm = queryParameters["SigAlg"];
        if (XTrace.HasListeners()) { Support.TraceMessage(string.Format("Signature algorithm: {0}", signedSignatureAlgorithm)); }

        // signedQueryString receives the still base64-encoded Signature value, not the query
        // string.
        signedQueryString = queryParameters["Signature"];
        if (XTrace.HasListeners()) { Support.TraceMessage("ParseQueryString - Signature: " + signedQueryString); }
        bool isSigned = !string.IsNullOrEmpty(signedQueryString);
        if (isSigned && key != null)
        {
            CheckSignatureAlgorithm(signedSignatureAlgorithm, key);
            // The full original query string is passed so CheckSignature can rebuild the signed
            // data from it.
            CheckSignature(queryString, signedQueryString, parameterName, key, signedSignatureAlgorithm);
        }

        return samlMessageAsXmlElement;
    }
}

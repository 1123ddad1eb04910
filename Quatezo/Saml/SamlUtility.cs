using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using System.Xml.XPath;
using Quatezo.Diagnostics;

namespace Quatezo.Saml
{
    /// <summary>
    /// SAML utility class. Mostly commonly used SAML recipes.
    /// </summary>
    internal static class SamlUtility
    {
        #region Debugging methods

        /// <summary>
        /// Logs a message.
        /// </summary>
        /// <param name="message">Message to log.</param>
        public static void LogMessage(string message)
        {
            XTrace.WriteLine(null, "SAML", TraceEventType.Verbose, 0, message, "SAML");
        }

        /// <summary>
        /// Logs a message.
        /// </summary>
        /// <param name="message">Message to log.</param>
        /// <param name="data">Data buffer from which the logged data starts.</param>
        public static void LogMessage(string message, byte[] data)
        {
            XTrace.WriteLine(null, "SAML", TraceEventType.Verbose, 0, message, "SAML", data, 0, data.Length);
        }

        /// <summary>
        /// Logs a message.
        /// </summary>
        /// <param name="message">Message to log.</param>
        /// <param name="args">Arguments for the message.</param>
        public static void LogMessage(string message, params string[] args)
        {
            XTrace.WriteLine(null, "SAML", TraceEventType.Verbose, "SAML", 0, message, args);
        }

        #endregion Debugging methods

        #region Encryption / Decryption methods

        /// <summary>
        /// Creates a symmetric key using the encryption method.
        /// </summary>
        /// <param name="encryptionMethodUsed">Encryption method to use to create the key.</param>
        /// <param name="key">Key to use. If not specified a random key is created.</param>
        /// <returns>Symmetric algorithm.</returns>
        /// <exception cref="SamlException">Thrown if the encryption method or symmetric key are invalid.</exception>
        private static SymmetricAlgorithm CreateSymmetricKey(EncryptionMethod encryptionMethodUsed, byte[] key)
        {
            if (encryptionMethodUsed == null)
            {
                throw new SamlException(SamlExceptionStatus.NoDataEncryptionMethodHasBeenSpecified);
            }

            if (XTrace.HasListeners())
            {
                LogMessage(string.Concat("Creating symmetric key of type: ", encryptionMethodUsed.KeyAlgorithm));
                if (key != null)
                {
                    LogMessage(string.Concat("Number of symmetric key bytes: ", key.Length));
                }
            }

            SymmetricAlgorithm symmetricAlgorithm;
            switch (encryptionMethodUsed.KeyAlgorithm)
            {
                case EncryptedXml.XmlEncTripleDESUrl:
                case EncryptedXml.XmlEncTripleDESKeyWrapUrl:
                    symmetricAlgorithm = TripleDES.Create();
                    symmetricAlgorithm.KeySize = 192;
                    break;
                case EncryptedXml.XmlEncAES128Url:     
                case EncryptedXml.XmlEncAES128KeyWrapUrl:
                    symmetricAlgorithm = Rijndael.Create();
                    symmetricAlgorithm.KeySize = 128;
                    break;
                case EncryptedXml.XmlEncAES192Url:
                case EncryptedXml.XmlEncAES192KeyWrapUrl:
                    symmetricAlgorithm = Rijndael.Create();
                    symmetricAlgorithm.KeySize = 192;
                    break;
                case EncryptedXml.XmlEncAES256Url:
                case EncryptedXml.XmlEncAES256KeyWrapUrl:
                    symmetricAlgorithm = Rijndael.Create();
                    symmetricAlgorithm.KeySize = 256;
                    break;
                default:
                    throw new SamlException(SamlExceptionStatus.UnsupportedKeyAlgorithm, encryptionMethodUsed.KeyAlgorithm);
            }

            if (key != null)
            {
                int keySize = key.Length * 8;
                if (keySize != symmetricAlgorithm.KeySize)
                {
                    throw new SamlException(SamlExceptionStatus.InvalidSymmetricKeySize, keySize, encryptionMethodUsed.KeyAlgorithm);
                }
                symmetricAlgorithm.Key = key;
            }

            return symmetricAlgorithm;
        }

        /// <summary>
        /// Determines whether the XML element contains a signature.
        /// </summary>
        /// <remarks>
        /// The method doesn't verify whether the signature is actually valid.
        /// </remarks>
        /// <param name="xmlElement">XML element to check.</param>
        /// <returns>True if the XML element has a signature, false otherwise.</returns>
        public static bool HasSignature(XmlElement xmlElement)
        {
            return (GetSignatureElement(xmlElement) != null);
        }

        /// <summary>
        /// Normalizes the XML.
        /// </summary>
        /// <param name="xmlElement">XML element to normalize.</param>
        /// <returns>Normalized XML element.</returns>
        public static XmlElement NormalizeXml(XmlElement xmlElement)
        {
            XPathNavigator navigator = xmlElement.CreateNavigator();
            IDictionary<string, string> namespaces =
                navigator.GetNamespacesInScope(XmlNamespaceScope.ExcludeXml);
            foreach (string prefix in namespaces.Keys)
            {
                if (string.IsNullOrEmpty(prefix))
                {
                    xmlElement.SetAttribute("xmlns", namespaces[prefix]);
                }
                else
                {
                    xmlElement.SetAttribute(string.Format("xmlns:{0}", prefix), namespaces[prefix]);
                }
            }

            XmlDocument document = CreateSafeXmlDocument();
            document.AppendChild(document.ImportNode(xmlElement, true));
            return document.DocumentElement;
        }

        /// <summary>
        /// Encrypts the XML using X.509 certificate embedded in the signature.
        /// </summary>
        /// <param name="xmlElement">XML element to encrypt.</param>
        /// <param name="key">Asymmetric key.</param>
        /// <param name="keyEncryptionMethod">Key encryption method.</param>
        /// <param name="dataEncryptionMethod">Data encryption method.</param>
        /// <param name="keyInfo">Key info that will be added to the encrypted key element.</param>
        /// <returns>Encrypted version of the XML element.</returns>
        /// <exception cref="SamlException">Thrown if the key doesn't contain a public key or the encryption fails.</exception>
        public static XmlElement EncryptXmlUsingKey(XmlElement xmlElement, AsymmetricAlgorithm key,
            EncryptionMethod keyEncryptionMethod, EncryptionMethod dataEncryptionMethod, KeyInfo keyInfo)
        {
            try
            {
                if (XTrace.HasListeners())
                {
                    LogMessage("Encrypting XML: " + xmlElement.OuterXml);
                }

                EncryptedData encryptedData = new EncryptedData();
                encryptedData.Type = EncryptedXml.XmlEncElementUrl;
                encryptedData.EncryptionMethod = dataEncryptionMethod;

                EncryptedKey encryptedKey = new EncryptedKey();
                encryptedKey.EncryptionMethod = keyEncryptionMethod;
                encryptedKey.KeyInfo = keyInfo;
                
                SymmetricAlgorithm symmetricAlgorithm = CreateSymmetricKey(dataEncryptionMethod, null);
                encryptedKey.CipherData.CipherValue = EncryptedXml.EncryptKey(symmetricAlgorithm.Key,
                    (RSA) key, keyEncryptionMethod.KeyAlgorithm == EncryptedXml.XmlEncRSAOAEPUrl);

                KeyInfoEncryptedKey keyInfoEncryptedKey = new KeyInfoEncryptedKey(encryptedKey);
                encryptedData.KeyInfo.AddClause(keyInfoEncryptedKey);

                EncryptedXml encryptedXml = new EncryptedXml();
                encryptedData.CipherData.CipherValue = encryptedXml.EncryptData(xmlElement, symmetricAlgorithm, false);

                XmlElement result = encryptedData.GetXml();
                if (XTrace.HasListeners())
                {
                    LogMessage("Encrypted XML: " + result.OuterXml);
                }

                return result;
            }
            catch (Exception ex)
            {
                throw new SamlException("Failed to encrypt XML using X.509 certificate.", ex);
            }
        }

        /// <summary>
        /// Encrypts the XML using X.509 certificate as part of the key info.
        /// </summary>
        /// <param name="xmlElement">XML element to encrypt.</param>
        /// <param name="certificate">X.509 certificate.</param>
        /// <param name="keyEncryptionMethod">Key encryption method.</param>
        /// <param name="dataEncryptionMethod">Data encryption method.</param>
        /// <returns>Encrypted version of the XML element.</returns>
        /// <exception cref="SamlException">Thrown if unable to create the key info.</exception>
        public static XmlElement EncryptXmlUsingCertificate(XmlElement xmlElement, X509Certificate2 certificate,
            EncryptionMethod keyEncryptionMethod, EncryptionMethod dataEncryptionMethod)
        {
            KeyInfo keyInfo;
            try
            {
                keyInfo = new KeyInfo();
                KeyInfoX509Data keyInfoX509Data = new KeyInfoX509Data();
                keyInfoX509Data.AddCertificate(certificate);
                keyInfo.AddClause(keyInfoX509Data);
            }
            catch (Exception ex)
            {
                throw new SamlException("Failed to create key info using X.509 certificate.", ex);
            }
            return EncryptXmlUsingKey(xmlElement, certificate.PublicKey.Key, keyEncryptionMethod, dataEncryptionMethod, keyInfo);
        }

        /// <summary>
        /// Decrypts the XML using the specified key.
        /// </summary>
        /// <param name="xmlElement">XML element to decrypt.</param>
        /// <param name="encryptedKeys">Encrypted keys.</param>
        /// <param name="key">Asymmetric key.</param>
        /// <param name="keyEncryptionMethod">Key encryption method.</param>
        /// <param name="dataEncryptionMethod">Data encryption method.</param>
        /// <returns>Decrypted version of the XML element.</returns>
        public static XmlElement DecryptXmlUsingKey(XmlElement xmlElement, XmlNodeList encryptedKeys, 
            AsymmetricAlgorithm key, EncryptionMethod keyEncryptionMethod, EncryptionMethod dataEncryptionMethod)
        {
            try
            {
                if (XTrace.HasListeners())
                {
                    LogMessage("Decrypting XML: " + xmlElement.OuterXml);
                }

                EncryptedData data = new EncryptedData();
                data.LoadXml(xmlElement);

                EncryptedKey encryptedKey = GetEncryptedKey(data, encryptedKeys);

                if (encryptedKey.EncryptionMethod != null)
                {
                    if (encryptedKey.EncryptionMethod.KeyAlgorithm == null)
                    {
                        throw new SamlException("No algorithm has been specified in the key encryption method.");
                    }
                    keyEncryptionMethod = encryptedKey.EncryptionMethod;
                }

                if (keyEncryptionMethod == null)
                {
                    throw new SamlException("No key encryption method has been specified.");
                }

                if (XTrace.HasListeners())
                {
                    LogMessage("Key encryption method: " + keyEncryptionMethod.KeyAlgorithm);
                }

                switch (keyEncryptionMethod.KeyAlgorithm)
                {
                    case EncryptedXml.XmlEncRSA15Url:
                        {
                            RSAPKCS1KeyExchangeDeformatter deformatter = new RSAPKCS1KeyExchangeDeformatter(key);
                            byte[] sessionKey = deformatter.DecryptKeyExchange(encryptedKey.CipherData.CipherValue);

                            if (data.EncryptionMethod != null)
                            {
                                if (data.EncryptionMethod.KeyAlgorithm == null)
                                {
                                    throw new SamlException("No algorithm has been specified in the data encryption method.");
                                }
                                dataEncryptionMethod = data.EncryptionMethod;
                            }

                            SymmetricAlgorithm symmetricAlgorithm = CreateSymmetricKey(dataEncryptionMethod, sessionKey);
                            EncryptedXml encryptedXml = new EncryptedXml();
                            byte[] byteValue = encryptedXml.DecryptData(data, symmetricAlgorithm);

                            string stringValue = Encoding.UTF8.GetString(byteValue);
                            if (XTrace.HasListeners())
                            {
                                LogMessage("Decrypted XML: " + stringValue);
                            }

                            XmlDocument document = CreateXmlDocument(stringValue);
                            return document.DocumentElement;
                        }
                    case EncryptedXml.XmlEncRSAOAEPUrl:
                        {
                            RSAOAEPKeyExchangeDeformatter deformatter = new RSAOAEPKeyExchangeDeformatter(key);
                            byte[] sessionKey = deformatter.DecryptKeyExchange(encryptedKey.CipherData.CipherValue);

                            if (data.EncryptionMethod != null)
                            {
                                if (data.EncryptionMethod.KeyAlgorithm == null)
                                {
                                    throw new SamlException("No algorithm has been specified in the data encryption method.");
                                }
                                dataEncryptionMethod = data.EncryptionMethod;
                            }

                            SymmetricAlgorithm symmetricAlgorithm = CreateSymmetricKey(dataEncryptionMethod, sessionKey);
                            EncryptedXml encryptedXml = new EncryptedXml();
                            byte[] byteValue = encryptedXml.DecryptData(data, symmetricAlgorithm);

                            string stringValue = Encoding.UTF8.GetString(byteValue);
                            if (XTrace.HasListeners())
                            {
                                LogMessage("Decrypted XML: " + stringValue);
                            }

                            XmlDocument document = CreateXmlDocument(stringValue);
                            return document.DocumentElement;
                        }
                        default:
                        throw new SamlException("Unsupported key encryption method " + keyEncryptionMethod.KeyAlgorithm);
                }
            }
            catch (Exception ex)
            {
                throw new SamlException(SamlExceptionStatus.FailedToDecryptXml, ex);
            }
        }

        /// <summary>
        /// Decrypts the XML using the specified X.509 certificate.
        /// </summary>
        /// <param name="xmlElement">XML element to decrypt.</param>
        /// <param name="encryptedKeys">Encrypted keys.</param>
        /// <param name="certificate">X.509 certificate.</param>
        /// <param name="keyEncryptionMethod">Key encryption method.</param>
        /// <param name="dataEncryptionMethod">Data encryption method.</param>
        /// <returns>Decrypted version of the XML element.</returns>
        public static XmlElement DecryptXmlUsingCertificate(XmlElement xmlElement, XmlNodeList encryptedKeys, 
            X509Certificate2 certificate, EncryptionMethod keyEncryptionMethod, EncryptionMethod dataEncryptionMethod)
        {
            if (certificate.PrivateKey == null)
            {
                throw new SamlException("The X.509 certificate doesn't contain a private key.");
            }
            return DecryptXmlUsingKey(xmlElement, encryptedKeys, certificate.PrivateKey, keyEncryptionMethod, dataEncryptionMethod);
        }

        /// <summary>
        /// Gets an encrypted key element from within encrypted data.
        /// </summary>
        /// <param name="encryptedData">Encrypted data to search for an encrypted key element.</param>
        /// <param name="encryptedKeys">List of encrypted key elements passed in.</param>
        /// <returns>An encrypted key element from within the encrypted data.</returns>
        /// <exception cref="SamlException">Thrown if no encrypted key could be found.</exception>
        private static EncryptedKey GetEncryptedKey(EncryptedData encryptedData, XmlNodeList encryptedKeys)
        {
            EncryptedKey encryptedKey = null;

            if (encryptedData.KeyInfo == null ||
                encryptedData.KeyInfo.Count == 0)
            {
                if (encryptedKeys == null ||
                    encryptedKeys.Count == 0)
                {
                    throw new SamlException("There are no encrypted keys included with the encrypted data.");
                }

                encryptedKey = new EncryptedKey();
                encryptedKey.LoadXml((XmlElement) encryptedKeys[0]);
            }
            else
            {
                foreach (KeyInfoClause keyInfoClause in encryptedData.KeyInfo)
                {
                    if (keyInfoClause is KeyInfoEncryptedKey)
                    {
                        encryptedKey = ((KeyInfoEncryptedKey) keyInfoClause).EncryptedKey;
                        break;
                    }
                    
                    if (keyInfoClause is KeyInfoRetrievalMethod)
                    {
                        KeyInfoRetrievalMethod keyInfoRetrievalMethod = (KeyInfoRetrievalMethod) keyInfoClause;

                        if (encryptedKeys == null ||
                            encryptedKeys.Count == 0)
                        {
                            throw new SamlException("There are no encrypted keys to reference from the key info retrieval method.");
                        }

                        int keyInfoIndex = -1;
                        
                        if (!string.IsNullOrEmpty(keyInfoRetrievalMethod.Uri))
                        {
                            string keyInfoRetrievalMethodUri = keyInfoRetrievalMethod.Uri;

                            if (keyInfoRetrievalMethodUri.StartsWith("#"))
                            {
                                keyInfoRetrievalMethodUri = keyInfoRetrievalMethodUri.Substring(1);
                            }

                            for (int i = 0; i < encryptedKeys.Count; i++)
                            {
                                XmlAttribute idAttribute = encryptedKeys[i].Attributes["Id"];
                                if (idAttribute != null && idAttribute.Value == keyInfoRetrievalMethodUri)
                                {
                                    keyInfoIndex = i;
                                    break;
                                }
                            }

                            if (keyInfoIndex == -1)
                            {
                                throw new SamlException(string.Format("An encrypted key with an ID of {0} couldn't be found.", keyInfoRetrievalMethodUri));
                            }
                        }
                        else
                        {
                            keyInfoIndex = 0;
                        }

                        encryptedKey = new EncryptedKey();
                        encryptedKey.LoadXml((XmlElement) encryptedKeys[keyInfoIndex]);
                        break;
                    }

                    LogMessage(string.Format("The key info clause {0} isn't supported and is being ignored.", keyInfoClause.GetType().Name));
                }

                if (encryptedKey == null)
                {
                    throw new SamlException("An encrypted key couldn't be found.");
                }
            }

            return encryptedKey;
        }

        /// <summary>
        /// Decrypts the XML element using the RSA key and specified encryption method.
        /// </summary>
        /// <param name="xmlElement">XML element to decrypt.</param>
        /// <param name="encryptedKey">Encrypted key to use for the decryption.</param>
        /// <param name="key">RSA algorithm.</param>
        /// <param name="encryptionMethod">Encryption method to override the one specified in the encrypted key.</param>
        /// <returns>Decrypted version of the XML element.</returns>
        public static XmlElement DecryptXmlUsingKey(XmlElement xmlElement, EncryptedKey encryptedKey, 
            AsymmetricAlgorithm key, EncryptionMethod encryptionMethod)
        {
            try
            {
                if (XTrace.HasListeners())
                {
                    LogMessage("XML to decrypt: " + xmlElement.OuterXml);
                }

                EncryptedData encryptedData = new EncryptedData();
                encryptedData.LoadXml(xmlElement);

                byte[] sessionKey;
                if (encryptedKey == null)
                {
                    IEnumerator enumerator = encryptedData.KeyInfo.GetEnumerator(typeof (KeyInfoEncryptedKey));
                    if (!enumerator.MoveNext())
                    {
                        throw new SamlException(SamlExceptionStatus.EncryptedDataDoesNotContainAnyEncryptedKeyInfo);
                    }

                    KeyInfoEncryptedKey keyInfoEncryptedKey = (KeyInfoEncryptedKey) enumerator.Current;
                    switch (keyInfoEncryptedKey.EncryptedKey.EncryptionMethod.KeyAlgorithm)
                    {
                        case EncryptedXml.XmlEncRSA15Url:
                            {
                                RSAPKCS1KeyExchangeDeformatter deformatter = new RSAPKCS1KeyExchangeDeformatter(key);
                                sessionKey = deformatter.DecryptKeyExchange(keyInfoEncryptedKey.EncryptedKey.CipherData.CipherValue);
                                break;
                            }
                        case EncryptedXml.XmlEncRSAOAEPUrl:
                            {
                                RSAOAEPKeyExchangeDeformatter deformatter = new RSAOAEPKeyExchangeDeformatter(key);
                                sessionKey = deformatter.DecryptKeyExchange(keyInfoEncryptedKey.EncryptedKey.CipherData.CipherValue);
                                break;
                            }
                        default:
                            throw new SamlException(SamlExceptionStatus.UnsupportedEncryptedKeyInfoEncryptionMethod,
                                keyInfoEncryptedKey.EncryptedKey.EncryptionMethod.KeyAlgorithm);
                    }
                }
                else
                {
                    sessionKey = EncryptedXml.DecryptKey(encryptedKey.CipherData.CipherValue, (RSA) key,
                        encryptedKey.EncryptionMethod != null && encryptedKey.EncryptionMethod.KeyAlgorithm == EncryptedXml.XmlEncRSAOAEPUrl);
                }

                if (encryptionMethod == null)
                {
                    encryptionMethod = encryptedData.EncryptionMethod;
                }

                SymmetricAlgorithm symmetricAlgorithm = CreateSymmetricKey(encryptionMethod, sessionKey);
                EncryptedXml encryptedXml = new EncryptedXml();
                byte[] byteValue = encryptedXml.DecryptData(encryptedData, symmetricAlgorithm);

                string stringValue = Encoding.UTF8.GetString(byteValue);
                if (XTrace.HasListeners())
                {
                    LogMessage("Decrypted XML: " + stringValue);
                }

                XmlDocument document = new XmlDocument();
                document.PreserveWhitespace = true;
                document.XmlResolver = null;
                document.LoadXml(stringValue);
                XmlElement result = document.DocumentElement;
                
                return result;
            }
            catch (Exception ex)
            {
                throw new SamlException(ex, SamlExceptionStatus.FailedToDecryptXml);
            }
        }

        #endregion Encryption / Decryption methods

        #region XML methods

        /// <summary>
        /// Gets the key info element from within an XML.
        /// </summary>
        /// <param name="xmlRoot">XML in which to search for key info.</param>
        /// <returns>The key info element or null if not found.</returns>
        public static XmlElement GetKeyInfoElement(XmlElement xmlRoot)
        {
            XmlElement signature = GetSignatureElement(xmlRoot);
            if (signature == null)
            {
                return null;
            }

            return (XmlElement) signature.SelectSingleNode("*[local-name(.) = 'KeyInfo' and namespace-uri(.) = 'http://www.w3.org/2000/09/xmldsig#']");
        }

        /// <summary>
        /// Gets the signature element from within an XML.
        /// </summary>
        /// <param name="xmlRoot">XML in which to search for a signature.</param>
        /// <returns>The signature element or null if not found.</returns>
        public static XmlElement GetSignatureElement(XmlElement xmlRoot)
        {
            return (XmlElement) xmlRoot.SelectSingleNode("*[local-name(.) = 'Signature' and namespace-uri(.) = 'http://www.w3.org/2000/09/xmldsig#']");
        }

        /// <summary>
        /// Gets the X.509 certificate element from within an XML.
        /// </summary>
        /// <param name="xmlRoot">XML in which to search for the X.509 certificate.</param>
        /// <returns>The X.509 certificate element or null if not found.</returns>
        public static XmlElement GetX509CertificateElement(XmlElement xmlRoot)
        {
            return (XmlElement) xmlRoot.SelectSingleNode(".//*[local-name(.) = 'X509Certificate' and namespace-uri(.) = 'http://www.w3.org/2000/09/xmldsig#']");
        }

        /// <summary>
        /// Loads the key info from the document using the needed namespace manager.
        /// </summary>
        /// <param name="xmlElement">XML element to load the key info from.</param>
        /// <returns>Key info or null if not found.</returns>
        public static KeyInfo GetKeyInfo(XmlElement xmlElement)
        {
            try
            {
                XmlElement keyInfoElement = GetKeyInfoElement(xmlElement);
                if (keyInfoElement == null)
                {
                    return null;
                }

                KeyInfo keyInfo = new KeyInfo();
                keyInfo.LoadXml(keyInfoElement);
                return keyInfo;
            }
            catch (Exception ex)
            {
                throw new SamlException("Failed to extract key info from XML.", ex);
            }
        }

        /// <summary>
        /// Loads the X.509 certificate from the document using the needed namespace manager.
        /// </summary>
        /// <param name="xmlElement">XML element to load the X.509 certificate from.</param>
        /// <returns>X.509 certificate or null if not found.</returns>
        public static X509Certificate2 GetCertificate(XmlElement xmlElement)
        {
            try
            {
                XmlElement certificateElement = GetX509CertificateElement(xmlElement);
                if (certificateElement == null)
                {
                    return null;
                }

                string certificateElementValue = certificateElement.InnerText.Trim();
                if (string.IsNullOrEmpty(certificateElementValue))
                {
                    return null;
                }

                return new X509Certificate2(Convert.FromBase64String(certificateElementValue));
            }
            catch (Exception ex)
            {
                throw new SamlException("Failed to extract X.509 certificate from XML.", ex);
            }
        }

        /// <summary>
        /// Converts the base 64 encoded string to a document element.
        /// </summary>
        /// <param name="base64String">Base 64 string.</param>
        /// <returns>Document element.</returns>
        public static XmlElement ConvertFromBase64String(string base64String)
        {
            return ConvertFromBase64String(base64String, Encoding.UTF8);
        }

        /// <summary>
        /// Converts the base 64 encoded string to a document element.
        /// </summary>
        /// <param name="base64String">Base 64 string.</param>
        /// <param name="encoding">Character encoding.</param>
        /// <returns>Document element.</returns>
        public static XmlElement ConvertFromBase64String(string base64String, Encoding encoding)
        {
            if (encoding == null)
            {
                throw new ArgumentNullException("encoding");
            }

            try
            {
                XmlDocument document = new XmlDocument();
                document.PreserveWhitespace = true;
                document.XmlResolver = null;
                document.LoadXml(encoding.GetString(Convert.FromBase64String(base64String)));
                return document.DocumentElement;
            }
            catch (Exception ex)
            {
                throw new SamlException(ex, SamlExceptionStatus.FailedToConvertFromBase64String);
            }
        }

        /// <summary>
        /// Converts the document element to a base 64 encoded string.
        /// </summary>
        /// <param name="xmlElement">Document element.</param>
        /// <returns>Base 64 string.</returns>
        public static string ConvertToBase64String(XmlElement xmlElement)
        {
            return ConvertToBase64String(xmlElement, Encoding.UTF8);
        }

        /// <summary>
        /// Converts the document element to a base 64 encoded string.
        /// </summary>
        /// <param name="xmlElement">Document element.</param>
        /// <param name="encoding">Character encoding.</param>
        /// <returns>Base 64 string.</returns>
        public static string ConvertToBase64String(XmlElement xmlElement, Encoding encoding)
        {
            if (xmlElement == null)
            {
                throw new ArgumentNullException("xmlElement");
            }
            if (encoding == null)
            {
                throw new ArgumentNullException("encoding");
            }

            try
            {
                return Convert.ToBase64String(encoding.GetBytes(xmlElement.OuterXml));
            }
            catch (Exception ex)
            {
                throw new SamlException(ex, SamlExceptionStatus.FailedToConvertFromBase64String);
            }
        }

        /// <summary>
        /// Converts the string to a Boolean value.
        /// </summary>
        /// <param name="value">Value to convert.</param>
        /// <returns>Boolean value.</returns>
        public static bool ConvertFromString(string value)
        {
            bool result;
            if (bool.TryParse(value, out result))
            {
                return result;
            }

            if (value == "0")
            {
                return false;
            }

            if (value == "1")
            {
                return true;
            }

            throw new SamlException(SamlExceptionStatus.FailedToConvertToBooleanValue, value);
        }

        /// <summary>
        /// Converts the specified UTC time to a <see cref="DateTime"/>.
        /// </summary>
        /// <param name="dateTime">Formatted UTC time.</param>
        /// <returns><see cref="DateTime"/> based on the UTC time.</returns>
        public static DateTime ConvertToDateTime(string dateTime)
        {
            if (dateTime == null)
            {
                throw new ArgumentNullException("dateTime");
            }

            try
            {
                return XmlConvert.ToDateTime(dateTime, XmlDateTimeSerializationMode.Utc);
            }
            catch (Exception ex)
            {
                throw new SamlException(ex, SamlExceptionStatus.FailedToConvertToDateTime);
            }
        }

        /// <summary>
        /// Serializes the current UTC time to a string.
        /// </summary>
        public static string ConvertToString()
        {
            return ConvertToString(DateTime.UtcNow);
        }

        /// <summary>
        /// Serializes the <see cref="DateTime"/> to a string.
        /// </summary>
        /// <param name="dateTime"><see cref="DateTime"/> to serialize.</param>
        /// <returns>Serialized value.</returns>
        public static string ConvertToString(DateTime dateTime)
        {
            DateTime dateTimeInUtc = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, dateTime.Second,
                SamlSettings.MillisecondPrecision ? dateTime.Millisecond : 0, DateTimeKind.Utc);
            return XmlConvert.ToString(dateTimeInUtc, XmlDateTimeSerializationMode.Utc);
        }

        /// <summary>
        /// Creates an XML element from an XML string.
        /// </summary>
        /// <param name="xmlString">XML string.</param>
        /// <returns>Document element.</returns>
        public static XmlElement CreateXmlElement(string xmlString)
        {
            try
            {
                XmlDocument document = CreateXmlDocument(xmlString);
                return document.DocumentElement;
            }
            catch (Exception ex)
            {
                throw new SamlException("Failed to load XML: " + xmlString, ex);
            }
        }

        /// <summary>
        /// Creates a safe XML document.
        /// </summary>
        public static XmlDocument CreateSafeXmlDocument()
        {
            XmlDocument document = new XmlDocument();
            document.PreserveWhitespace = true;
            document.XmlResolver = null;
            return document;
        }

        /// <summary>
        /// Creates an XML document from a string.
        /// </summary>
        /// <param name="xmlString">XML string.</param>
        /// <returns>XML document.</returns>
        public static XmlDocument CreateXmlDocument(string xmlString)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.ProhibitDtd = true;
            settings.XmlResolver = null;
            XmlDocument document = CreateSafeXmlDocument();
            using (XmlReader xmlReader = XmlReader.Create(new StringReader(xmlString), settings))
            {
                document.Load(xmlReader);
            }
            return document;
        }

        #endregion XML methods

        #region HTTP methods

        /// <summary>
        /// Converts the name value collection to an HTTP POST query string.
        /// </summary>
        /// <param name="values">Collection of values to use to build the query string.</param>
        /// <returns>HTTP POST query string (not prefixed with a '?').</returns>
        public static string CreateQueryString(NameValueCollection values)
        {
            return CreateQueryString(values, true);
        }

        /// <summary>
        /// Converts the name value collection to an HTTP POST query string.
        /// </summary>
        /// <param name="values">Collection of values to use to build the query string.</param>
        /// <param name="encodeUrl">True is the URL value is supposed to be encoded (normally used for POST).</param>
        /// <returns>HTTP POST query string (not prefixed with a '?').</returns>
        public static string CreateQueryString(NameValueCollection values, bool encodeUrl)
        {
            StringBuilder result = new StringBuilder();

            string separator = null;
            foreach (string key in values.Keys)
            {
                if (!string.IsNullOrEmpty(separator))
                {
                    result.Append(separator);
                }

                string value = values[key];
                if (encodeUrl)
                {
                    value = UrlEncode(value);
                }

                result.AppendFormat("{0}={1}", key, value);
                separator = "&";
            }

            string resultString = result.ToString();
            if (XTrace.HasListeners())
            {
                LogMessage("SAML HTTP query string: " + resultString);
            }

            return resultString;
        }

        /// <summary>
        /// Appends additional query string parameters to the specified URL.
        /// </summary>
        /// <param name="url">URL to append the query string.</param>
        /// <param name="values">Collection of values to use to build the query string.</param>
        /// <returns>URL with additional query string parameters appended with '?' or '&' depending if there already are query string parameters.</returns>
        public static string AppendQueryString(string url, NameValueCollection values)
        {
            if (values == null || values.Count == 0)
            {
                return url;
            }

            string parameterPrefix = url.Contains("?") ? "&" : "?";
            return string.Format("{0}{1}{2}", url, parameterPrefix, CreateQueryString(values));
        }

        /// <summary>
        /// Encodes the value to be used in HTML.
        /// </summary>
        /// <param name="value">Value to be encoded.</param>
        /// <returns>Encoded value.</returns>
        public static string EncodeHtml(string value)
        {
            return HttpUtility.HtmlEncode(value);
        }

        /// <summary>
        /// Decodes the value that was used in a URL.
        /// </summary>
        /// <param name="value">Value to be decoded.</param>
        /// <returns>Decoded value.</returns>
        public static string DecodeUrl(string value)
        {
            return HttpUtility.UrlDecode(value);
        }

        /// <summary>
        /// Encodes the value to be used in a URL.
        /// </summary>
        /// <param name="value">Value to be encoded.</param>
        /// <returns>Encoded value.</returns>
        public static string EncodeUrl(string value)
        {
            return HttpUtility.UrlEncode(value);
        }

        /// <summary>
        /// Match evaluator used to make URL encoding compliant with .NET 4.0 runtime.
        /// </summary>
        /// <param name="match">RegEx match.</param>
        /// <returns>Converted value.</returns>
        private static string ToUpperMatchEvaluator(Match match)
        {
            return match.Value.ToUpper();
        }

        /// <summary>
        /// URL encodes the specified value.
        /// </summary>
        /// <param name="value">Value to URL encode.</param>
        /// <returns>Encoded value.</returns>
        public static string UrlEncode(string value)
        {
            string encoded = HttpUtility.UrlEncode(value);

            // Percent encoded bytes are changed to upper case hex values (example: %3a becomes %3A).
            Regex escapeRegex = new Regex("%.{2}");
            MatchEvaluator toUpper = ToUpperMatchEvaluator;
            return escapeRegex.Replace(encoded, toUpper);
        }

        /// <summary>
        /// Gets the specified value from the HTTP form.
        /// </summary>
        /// <param name="request">HTTP request.</param>
        /// <param name="variableName">Form variable name.</param>
        /// <returns>Variable value.</returns>
        public static string GetFormVariable(HttpRequest request, string variableName)
        {
            string value = request.Form[variableName];
            if (string.IsNullOrEmpty(value))
            {
                if (XTrace.HasListeners())
                {
                    LogMessage(string.Format("Missing form variable {0}", variableName));
                }

                return null;
            }
            
            if (XTrace.HasListeners())
            {
                LogMessage(string.Format("Form variable {0}={1}", variableName, value));
            }

            return value;
        }

        /// <summary>
        /// Gets the specified value from the HTTP query string.
        /// </summary>
        /// <param name="request">HTTP request.</param>
        /// <param name="valueName">Query string value name.</param>
        /// <returns>Variable value.</returns>
        public static string GetQueryStringValue(HttpRequest request, string valueName)
        {
            string value = request.QueryString[valueName];
            if (string.IsNullOrEmpty(value))
            {
                if (XTrace.HasListeners())
                {
                    LogMessage(string.Format("Missing query string value: {0}", valueName));
                }

                return null;
            }
            
            if (XTrace.HasListeners())
            {
                LogMessage(string.Format("Query string value: {0}={1}", valueName, value));
            }

            return value;
        }

        /// <summary>
        /// Parses the query string and returns a name value collection (case insensitive).
        /// </summary>
        /// <param name="url">URL containing the query string to parse.</param>
        /// <returns>List of query string values.</returns>
        public static NameValueCollection ParseQueryString(string url)
        {
            return ParseQueryString(url, true);
        }

        /// <summary>
        /// Parses the query string and returns a name value collection (case insensitive).
        /// </summary>
        /// <param name="url">URL containing the query string to parse.</param>
        /// <param name="decodeUrl">True if the URL value is supposed to be decoded (normally used for POST).</param>
        /// <returns>List of query string values.</returns>
        public static NameValueCollection ParseQueryString(string url, bool decodeUrl)
        {
            NameValueCollection queryStringValues = new NameValueCollection();
            
            int queryStringIndex = url.IndexOf('?');
            if (queryStringIndex >= 0 && queryStringIndex + 1 < url.Length)
            {
                string queryString = url.Substring(queryStringIndex + 1);
                foreach (string queryStringPair in queryString.Split('&'))
                {
                    if (queryStringPair.Length > 0)
                    {
                        string key;
                        string value;
                        
                        int separatorIndex = queryStringPair.IndexOf('=');
                        if (separatorIndex >= 0)
                        {
                            // Most likely the normal scenario where both the key and value is specified
                            key = queryStringPair.Substring(0, separatorIndex);
                            value = queryStringPair.Substring(key.Length + 1);
                            if (decodeUrl)
                            {
                                value = DecodeUrl(value);
                            }
                        }
                        else
                        {
                            // Only a key name is provided with no value, we need to fill the value with an empty string
                            key = queryStringPair;
                            value = string.Empty;
                        }

                        queryStringValues.Add(key, value);
                    }
                }
            }

            return queryStringValues;
        }

        /// <summary>
        /// Redirects to the specified URL and query string.
        /// </summary>
        /// <param name="context">HTTP context.</param>
        /// <param name="url">URL to which the browser should redirect.</param>
        /// <param name="queryStringValues">Collection of values to use to build the query string.</param>
        public static void RedirectBrowser(HttpResponse context, string url, NameValueCollection queryStringValues)
        {
            string redirectUrl = AppendQueryString(url, queryStringValues);
            if (XTrace.HasListeners())
            {
                LogMessage("Redirect to: " + redirectUrl);    
            }
            
            context.Redirect(redirectUrl, false);
        }

        #endregion HTTP methods
    }
}

using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using Quatezo.Saml;

namespace Quatezo.Saml2
{
    /// <summary>
    /// The saml:EncryptedAssertion element: an assertion (or any element) encrypted with a random key of the
    /// data encryption method, that key encrypted (RSA-1.5) with the certificate's public key.
    /// </summary>
    public class EncryptedAssertion : EncryptedElementType
    {
        public EncryptedAssertion(XmlElement xmlElement)
            : base(xmlElement)
        {
            if (!IsValid(xmlElement))
            {
                throw new SamlException("The XML is not an EncryptedAssertion.");
            }
        }

        public EncryptedAssertion(Assertion assertion, X509Certificate2 certificate, EncryptionMethod encryptionMethod)
            : this(assertion.GetXml(), certificate, encryptionMethod)
        {
        }

        public EncryptedAssertion(XmlElement xmlElement, X509Certificate2 certificate, EncryptionMethod encryptionMethod)
        {
            EncryptedData = SamlUtility.EncryptXmlUsingCertificate(xmlElement, certificate,
                new EncryptionMethod(EncryptedXml.XmlEncRSA15Url), encryptionMethod);
        }

        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.LocalName.Equals("EncryptedAssertion") && xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:assertion");
        }

        public override XmlElement GetXml(XmlDocument xmlDocument)
        {
            XmlElement xmlElement = xmlDocument.CreateElement("saml", "EncryptedAssertion", "urn:oasis:names:tc:SAML:2.0:assertion");
            UpdateXml(xmlElement);
            return xmlElement;
        }

        public Assertion Decrypt(AsymmetricAlgorithm key, EncryptionMethod encryptionMethod)
        {
            return new Assertion(DecryptToXmlElement(key, encryptionMethod));
        }

        /// <summary>
        /// Decrypts with the private key; a null encryption method means the one the encrypted data names.
        /// </summary>
        public XmlElement DecryptToXmlElement(AsymmetricAlgorithm key, EncryptionMethod encryptionMethod)
        {
            // The key is in the encrypted data's key info, or else the first EncryptedKey beside it.
            EncryptedKey encryptedKey = EncryptedKeys != null && EncryptedKeys.Count > 0 ? GetEncryptedKeyObjects()[0] : null;
            return SamlUtility.DecryptXmlUsingKey(EncryptedData, encryptedKey, key, encryptionMethod);
        }
    }
}

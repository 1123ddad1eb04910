/*
 * Serves as a base for SAML elements carried in encrypted form. It keeps an element's
 * xenc:EncryptedData child and its xenc:EncryptedKey children and can write copies of them into
 * another element. It can also turn the key elements into EncryptedKey objects for decryption.
 */
using System.Collections.Generic;
using System.Xml;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using Quatezo.Saml;

namespace Quatezo.Saml2
{
    public abstract class EncryptedElementType : Saml.SamlObject
    {
        // xenc:EncryptedData
        private XmlElement encryptedData;

        // xenc:EncryptedKey elements
        private XmlNodeList encryptedKeys;
        
        protected EncryptedElementType()
            : base(null)
        {
        }

        protected EncryptedElementType(XmlElement xmlElement)
            : base(xmlElement)
        {
            // Only direct children in the XML Encryption namespace match. SelectSingleNode gives
            // null when there is no EncryptedData, and SelectNodes gives an empty list when there
            // are no keys.
            encryptedData = (XmlElement)xmlElement.SelectSingleNode("*[local-name(.) = 'EncryptedData' and namespace-uri(.) = 'http://www.w3.org/2001/04/xmlenc#']");
            encryptedKeys = xmlElement.SelectNodes("*[local-name(.) = 'EncryptedKey' and namespace-uri(.) = 'http://www.w3.org/2001/04/xmlenc#']");
        }

        public EncryptedElementType(XmlElement encryptedData, XmlNodeList encryptedKeys)
            : base(encryptedData)
        {
            this.encryptedData = encryptedData;
            this.encryptedKeys = encryptedKeys;
        }


        /// <summary>
        /// Appends deep copies imported into the target's document, EncryptedData first and then
        /// each key in order. The original nodes stay in their own document.
        /// </summary>
        protected void UpdateXml(XmlElement xmlElement)
        {
            if (encryptedData != null)
            {
                xmlElement.AppendChild(xmlElement.OwnerDocument.ImportNode(encryptedData, true));
            }

            if (encryptedKeys != null)
            {
                foreach (XmlElement xmlChildElement in encryptedKeys)
                {
                    xmlElement.AppendChild(xmlElement.OwnerDocument.ImportNode(xmlChildElement, true));

                }
            }
        }


        public XmlElement EncryptedData
        {
            get { return encryptedData; }
            set { encryptedData = value; }
        }


        public XmlNodeList EncryptedKeys
        {
            get { return encryptedKeys; }
            set { encryptedKeys = value; }
        }


        public static KeyInfo GetKeyInfo(XmlElement xmlElement)
        {
            return Support.HackGetKeyInfo(xmlElement);
        }


        public static X509Certificate2 GetCertificate(XmlElement xmlElement)
        {
            return Support.HackGetCertificate(xmlElement);
        }


        public IList<EncryptedKey> GetEncryptedKeyObjects()
        {
            List<EncryptedKey> encryptedKeys = new List<EncryptedKey>();

            // Needs encryptedKeys to be set: the parameterless constructor leaves it null, and a
            // foreach over null throws NullReferenceException.
            foreach (XmlElement xmlElement in this.encryptedKeys)
            {
                EncryptedKey encryptedKey = new EncryptedKey();
                encryptedKey.LoadXml(xmlElement);
                encryptedKeys.Add(encryptedKey);
            }

            return encryptedKeys;
        }
    }
}

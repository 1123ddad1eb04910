using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace Quatezo.Saml
{
    /// <summary>
    /// Base for SAML objects that carry an enveloped XML signature over the element with their ID.
    /// </summary>
    public abstract class SignableSamlObject : SamlObject
    {
        protected XmlElement _signatureElement;

        protected SignableSamlObject(XmlElement element)
            : base(element)
        {
        }

        public abstract string Id { get; set; }

        /// <summary>
        /// The ds:Signature of the object, parsed or made by <see cref="Sign"/>; null if none.
        /// </summary>
        public XmlElement SignatureElement
        {
            get { return _signatureElement; }
        }

        /// <summary>
        /// Prefixes kept by the exclusive canonicalisation of the signed element.
        /// </summary>
        protected virtual string DefaultInclusiveNamespacesPrefixList
        {
            get { return null; }
        }

        /// <summary>
        /// A SignedXml over the document holding the element, able to find it by its ID.
        /// </summary>
        protected abstract SignedXml CreateSignedXml();

        protected static bool IsSignatureElement(XmlElement xmlElement)
        {
            return xmlElement.LocalName == "Signature" && xmlElement.NamespaceURI == SignedXml.XmlDsigNamespaceUrl;
        }

        /// <summary>
        /// Signs the object with the certificate's private key: enveloped signature, exclusive canonicalisation,
        /// a reference to #Id, the certificate in the key info.
        /// </summary>
        public void Sign(X509Certificate2 certificate)
        {
            try
            {
                // A signature the element already has would be signed with it and then replaced by ExportSignature,
                // so that the new one never checks: it leaves the element first.
                if (_signatureElement != null && _signatureElement.ParentNode != null)
                {
                    _signatureElement.ParentNode.RemoveChild(_signatureElement);
                }
                AsymmetricAlgorithm key = certificate.PrivateKey;
                SignedXml signedXml = CreateSignedXml();
                signedXml.SigningKey = key;
                signedXml.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl;
                signedXml.SignedInfo.SignatureMethod = key is DSA ? SignedXml.XmlDsigDSAUrl : SignedXml.XmlDsigRSASHA1Url;

                Reference reference = new Reference("#" + Id);
                reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
                reference.AddTransform(new XmlDsigExcC14NTransform(DefaultInclusiveNamespacesPrefixList));
                signedXml.AddReference(reference);

                KeyInfo keyInfo = new KeyInfo();
                keyInfo.AddClause(new KeyInfoX509Data(certificate));
                signedXml.KeyInfo = keyInfo;

                signedXml.ComputeSignature();
                _signatureElement = signedXml.GetXml();
            }
            catch (Exception ex)
            {
                throw new SamlException(ex, SamlExceptionStatus.FailedToGenerateXmlSignature);
            }
        }

        /// <summary>
        /// Verifies the signature with the key of its key info.
        /// </summary>
        public bool Validate()
        {
            return Validate((X509Certificate2)null);
        }

        /// <summary>
        /// Verifies the signature with the certificate's public key (the signature only, not the chain); a null
        /// certificate means the key of the key info.
        /// </summary>
        public bool Validate(X509Certificate2 certificate)
        {
            SignedXml signedXml = LoadSignature();
            try
            {
                return certificate == null ? signedXml.CheckSignature() : signedXml.CheckSignature(certificate, true);
            }
            catch (Exception ex)
            {
                throw new SamlException(ex, SamlExceptionStatus.FailedToVerifyTheXmlSignature);
            }
        }

        /// <summary>
        /// Verifies the signature with the key.
        /// </summary>
        public bool Validate(AsymmetricAlgorithm key)
        {
            SignedXml signedXml = LoadSignature();
            try
            {
                return signedXml.CheckSignature(key);
            }
            catch (Exception ex)
            {
                throw new SamlException(ex, SamlExceptionStatus.FailedToVerifyTheXmlSignature);
            }
        }

        private SignedXml LoadSignature()
        {
            if (_signatureElement == null)
            {
                throw new SamlException(SamlExceptionStatus.FailedToVerifyTheXmlSignature);
            }
            SignedXml signedXml = CreateSignedXml();
            signedXml.LoadXml(_signatureElement);
            return signedXml;
        }

        /// <summary>
        /// Puts the signature into the element (the one the object was read from), in place of any signature
        /// it has, at the place <see cref="GetSignaturePrecedingNode"/> gives.
        /// </summary>
        public void ExportSignature(XmlElement xmlElement)
        {
            foreach (XmlNode childNode in xmlElement.ChildNodes)
            {
                if (childNode is XmlElement && IsSignatureElement((XmlElement)childNode))
                {
                    xmlElement.RemoveChild(childNode);
                    break;
                }
            }

            XmlNode signature = xmlElement.OwnerDocument.ImportNode(_signatureElement, true);
            xmlElement.InsertAfter(signature, GetSignaturePrecedingNode(xmlElement));
        }

        /// <summary>
        /// The child after which the signature goes, or null to put it first: after the Issuer child if there is
        /// one (SAML 2.0), else first (metadata). SAML 1.1 objects override it.
        /// </summary>
        protected virtual XmlNode GetSignaturePrecedingNode(XmlElement xmlElement)
        {
            foreach (XmlNode childNode in xmlElement.ChildNodes)
            {
                if (childNode is XmlElement && childNode.LocalName == "Issuer")
                {
                    return childNode;
                }
            }
            return null;
        }
    }
}

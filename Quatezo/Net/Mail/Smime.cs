using System;
using System.Security.Cryptography.X509Certificates;
using Quatezo.Security.Certificates;

namespace Quatezo.Net.Mail
{
    /// <summary>
    /// Encrypts and decrypts MIME messages to provide confidentiality.
    /// </summary>
    public static class Smime
    {
        private static Quatezo.Security.Certificates.CertificateWrapper[] ConvertCertificates(params X509Certificate2[] inputCerts)
        {
            // The result has one entry per input certificate, in the same order. An empty array
            // gives an empty result.
            CertificateWrapper[] certificates = new CertificateWrapper[inputCerts.Length];

            for (int i = 0; i < inputCerts.Length; i++) {
                // Any null entry fails the whole call before the message is changed.
                if (inputCerts[i] == null) {
                    throw new ArgumentException(
                        "One or more encryption certificate object is null.", "inputCerts");
                }
                // Only the raw certificate bytes are passed on, so the private key from the
                // X509Certificate2 is not taken over.
                certificates[i] = new CertificateWrapper(inputCerts[i].RawData);
            }

            return certificates;
        }

        /// <summary>
        /// Decrypts the S/MIME body.
        /// </summary>
        public static void Decrypt(MailMessage message)
        {
            // Decryption changes the message in place.
            if (message == null) { throw new ArgumentNullException("message"); }

            message.Decrypt();
        }

        /// <summary>
        /// Encrypts the S/MIME body using TripleDES symmetric cipher.
        /// </summary>
        /// <param name="message">
        /// Mail message to encrypt. On return is set to encrypted message. 
        /// </param>
        /// <param name="inputCerts">
        /// Certificates of the recipients.
        /// </param>
        /// <exception cref="ArgumentNullException"><c>message</c> is <c>null</c>.</exception>
        /// <exception cref="ArgumentException"><c>inputCerts</c> contains null object.</exception>
        public static void Encrypt(MailMessage message, params X509Certificate2[] inputCerts)
        {
            // When no cipher is given, TripleDES is the default.
            Encrypt(message, MessageEncryptionAlgorithm.TripleDES, inputCerts);
        }

        /// <summary>
        /// Encrypts the S/MIME body using the specified symmetric cipher.
        /// </summary>
        /// <param name="message">
        /// Mail message to encrypt. On return is set to encrypted message. 
        /// </param>
        /// <param name="encryptionAlgorithm">
        /// Symmetric encryption algorithm used to encrypt message body.
        /// </param>
        /// <param name="inputCerts">
        /// Certificates of the recipients.
        /// </param>
        /// <exception cref="ArgumentNullException"><c>message</c> is <c>null</c>.</exception>
        /// <exception cref="ArgumentException"><c>inputCerts</c> contains null object.</exception>
        public static void Encrypt(MailMessage message, MessageEncryptionAlgorithm encryptionAlgorithm, 
            params X509Certificate2[] inputCerts)
        {
            // The message is checked before the certificates, so a null message throws
            // ArgumentNullException even when the certificates are also invalid.
            if (message == null) { throw new ArgumentNullException("message"); }

            CertificateWrapper[] certificates = ConvertCertificates(inputCerts);

            // Encryption changes the message in place and replaces its body with the encrypted
            // form.
            message.Encrypt(encryptionAlgorithm, certificates);
        }

        /// <summary>
        /// Adds an attached S/MIME signature used to verify the sender of the message.
        /// </summary>
        /// <param name="message">
        /// Mail message to sign.
        /// </param>
        /// <param name="algorithm">
        /// Hash algorithm.
        /// </param>
        /// <param name="inputCerts">
        /// A collection of public key certificates.
        /// </param>
        /// <exception cref="ArgumentNullException"><c>message</c> is <c>null</c>.</exception>
        public static void Sign(MailMessage message, HashAlgorithmType algorithm, 
            params X509Certificate2[] inputCerts)
        {
            if (message == null) { throw new ArgumentNullException("message"); }

            CertificateWrapper[] certificates = ConvertCertificates(inputCerts);

            message.Sign(algorithm, certificates);
        }

        /// <summary>
        /// Adds an attached S/MIME signature used to verify the sender of the message using SHA1 
        /// hash algorithm.
        /// </summary>
        /// <param name="message">
        /// Mail message to sign.
        /// </param>
        /// <param name="inputCerts">
        /// A collection of public key certificates.
        /// </param>
        /// <exception cref="ArgumentNullException"><c>message</c> is <c>null</c>.</exception>
        public static void Sign(MailMessage message, params X509Certificate2[] inputCerts)
        {
            // When no hash algorithm is given, SHA1 is the default.
            Sign(message, HashAlgorithmType.SHA1, inputCerts);
        }

        /// <summary>
        /// Validates S/MIME signature and returns the validation result.
        /// </summary>
        /// <param name="message">
        /// Mail message to validate.
        /// </param>
        /// <exception cref="ArgumentNullException"><c>message</c> is <c>null</c>.</exception>
        public static MailSignatureValidationResult Validate(MailMessage message)
        {
            if (message == null) { throw new ArgumentNullException("message"); }

            return message.Validate();
        }
    }
}

/*
 * Accumulates signature and certificate verification outcomes as bit flags. Statuses are only ever
 * ORed in, so an error flag stays set once added. The result counts as valid only while the
 * signature status equals NoError.
 */
using Quatezo.Security.Certificates;
namespace Quatezo.Security.Cryptography.Pkcs
{
    /// Specifies the validation status of the signature.
                        internal class SignatureValidationResult
                        {
        private SignatureValidationStatus status;
        CertificateVerificationStatus certificateStatus;

                        public SignatureValidationStatus Status {
                                get { return status; }
        }

                                public CertificateVerificationStatus CertificateStatus {
                                get { return certificateStatus; }
        }

                        public bool IsValid {
            get { return (status == SignatureValidationStatus.NoError); }
        }

                        internal void AddStatus(SignatureValidationStatus value) {
                // A NoError value leaves the accumulated status unchanged.
                if (value != SignatureValidationStatus.NoError)
                                    status |= value;
        }

                        internal void AddCertificateResult(CertificateVerificationResult certificateResult) {
                // Append flags and errors.
                certificateStatus |= certificateResult.Status;
            
            // An invalid certificate also marks the signature with CertificateNotValid, which
            // makes IsValid false.
            if (!certificateResult.IsValid)
                status |= SignatureValidationStatus.CertificateNotValid;
        }

                        /// <summary>
                        /// Merging ORs both fields, so errors from either result are kept.
                        /// </summary>
                        internal void Merge(SignatureValidationResult other) {
            // Append flags and errors.
            status |= other.status;
            certificateStatus |= other.certificateStatus;
        }

                        /// <summary>
                        /// Both fields start at their enum default.
                        /// </summary>
                        internal SignatureValidationResult() {
        }
    }
}

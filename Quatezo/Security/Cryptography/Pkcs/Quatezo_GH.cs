using Quatezo.Security.Certificates;
namespace Quatezo.Security.Cryptography.Pkcs
{
    /// Specifies the validation status of the signature.
                        internal class Quatezo_GH
                        {
        private SignatureValidationStatus status;
        CertificateVerificationStatus certificateStatus;

                        public SignatureValidationStatus Quatezo_SHE {
                                get { return status; }
        }

                                public CertificateVerificationStatus Quatezo_THE {
                                get { return certificateStatus; }
        }

                        /// <summary>
                        /// Stays true only while no error flag has been recorded.
                        /// </summary>
                        public bool Quatezo_UHE {
            get { return (status == SignatureValidationStatus.NoError); }
        }

                        internal void Quatezo_HGE(SignatureValidationStatus value) {
                // NoError is skipped, so a success report never changes the stored status.
                if (value != SignatureValidationStatus.NoError)
                                    status |= value;
        }

                        internal void Quatezo_QGE(CertificateVerificationResult certificateResult) {
                // Append flags and errors.
                certificateStatus |= certificateResult.Status;
            
            // A failed certificate check also marks the signature itself with CertificateNotValid.
            if (!certificateResult.IsValid)
                status |= SignatureValidationStatus.CertificateNotValid;
        }

                        /// <summary>
                        /// Merges another record's flags into this one. The other record is not
                        /// changed.
                        /// </summary>
                        internal void Quatezo_HFE(Quatezo_GH other) {
            // Append flags and errors.
            status |= other.status;
            certificateStatus |= other.certificateStatus;
        }

                        internal Quatezo_GH() {
        }
    }
}

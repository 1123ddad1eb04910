using System.Security.Cryptography.X509Certificates;
using Quatezo.Security.Certificates;
using Quatezo.Security.Cryptography.Pkcs;

namespace Quatezo.Net.Mail
{
	/// <summary>
	/// What checking the S/MIME signature of a message found.
	/// </summary>
	public class MailSignatureValidationResult
	{
		private readonly SignatureValidationStatus status;
		private readonly CertificateVerificationStatus certificateStatus;
		private readonly X509Certificate2[] signers;

		internal MailSignatureValidationResult(SignatureValidationResult result, X509Certificate2[] signers)
		{
			status = result.Status;
			certificateStatus = result.CertificateStatus;
			this.signers = signers;
		}

		/// <summary>
		/// True when the signatures match the content and the signers' certificates are valid.
		/// </summary>
		public bool IsValid
		{
			get { return status == SignatureValidationStatus.NoError; }
		}

		/// <summary>
		/// True when the signatures match the content, whatever the certificates' state.
		/// </summary>
		public bool IsSignatureValid
		{
			get { return (status & (SignatureValidationStatus.SignatureNotValid | SignatureValidationStatus.CertificateNotFound)) == 0; }
		}

		public SignatureValidationStatus Status
		{
			get { return status; }
		}

		/// <summary>
		/// What is wrong with the signers' certificates or their chains.
		/// </summary>
		public CertificateVerificationStatus CertificateStatus
		{
			get { return certificateStatus; }
		}

		/// <summary>
		/// The signers' certificates found in the message.
		/// </summary>
		public X509Certificate2[] SignerCertificates
		{
			get { return signers; }
		}
	}
}

/*
 * Wraps the status flags of a certificate check. IsValid is true only when no flag is set, so any
 * single flag, such as IncompleteChain, makes it false.
 */
namespace Quatezo.Security.Certificates
{
	/// <summary>
	/// The result of a certificate check.
	/// </summary>
	internal class CertificateVerificationResult
	{
		private readonly CertificateVerificationStatus status;

		internal CertificateVerificationResult(CertificateVerificationStatus status)
		{
			this.status = status;
		}

		public CertificateVerificationStatus Status
		{
			get { return status; }
		}

		public bool IsValid
		{
			get { return status == CertificateVerificationStatus.NoError; }
		}
	}
}

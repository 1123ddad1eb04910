namespace Quatezo.Security.Certificates
{
	/// <summary>
	/// The result of a certificate check.
	/// </summary>
	internal class Quatezo_KK
	{
		private readonly CertificateVerificationStatus status;

		internal Quatezo_KK(CertificateVerificationStatus status)
		{
			this.status = status;
		}

		public CertificateVerificationStatus Quatezo_SHE
		{
			get { return status; }
		}

		public bool Quatezo_UHE
		{
			get { return status == CertificateVerificationStatus.NoError; }
		}
	}
}

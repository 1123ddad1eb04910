namespace Quatezo.Security.Certificates
{
	/// <summary>
	/// Options of a certificate check.
	/// </summary>
	[System.Flags]
	internal enum CertificateVerificationOptions
	{
		/// <summary>The certificate and its chain are checked.</summary>
		Default = 0,
	}
}

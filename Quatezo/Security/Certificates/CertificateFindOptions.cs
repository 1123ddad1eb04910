namespace Quatezo.Security.Certificates
{
	/// <summary>
	/// Flags of a certificate search; 0 is a plain search.
	/// </summary>
	[System.Flags]
	internal enum CertificateFindOptions
	{
	}
}

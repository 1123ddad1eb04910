namespace Quatezo.Security.Certificates
{
	/// <summary>
	/// What a certificate search compares.
	/// </summary>
	internal enum CertificateFindType
	{
		/// <summary>The subject key identifier.</summary>
		SubjectKeyIdentifier,
	}
}

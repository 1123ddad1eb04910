namespace Quatezo.Security.Certificates
{
	/// <summary>
	/// Finds the certificate (with its chain) of a signer or recipient.
	/// </summary>
	internal interface ICertificateResolver
	{
		/// <summary>
		/// The chain of the identified certificate, or null when it is not found.
		/// </summary>
		CertificateChain Resolve(SubjectIdentifier identifier, CertificateStore extraStore);
	}
}

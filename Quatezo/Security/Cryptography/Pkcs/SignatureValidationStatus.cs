namespace Quatezo.Security.Cryptography.Pkcs
{
	/// <summary>
	/// Problems found when checking a signature.
	/// </summary>
	[System.Flags]
	public enum SignatureValidationStatus
	{
		NoError = 0,
		/// <summary>The signer's certificate or its chain is not valid.</summary>
		CertificateNotValid = 0x1,
		/// <summary>The signature does not match the content (changed, or signed by another key).</summary>
		SignatureNotValid = 0x2,
		/// <summary>The signer's certificate was not found.</summary>
		CertificateNotFound = 0x4,
	}
}

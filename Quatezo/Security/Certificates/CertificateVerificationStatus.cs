namespace Quatezo.Security.Certificates
{
	/// <summary>
	/// Problems found with a certificate or its chain; the values are those of
	/// X509ChainStatusFlags.
	/// </summary>
	[System.Flags]
	public enum CertificateVerificationStatus
	{
		NoError = 0,
		TimeNotValid = 0x1,
		Revoked = 0x4,
		SignatureNotValid = 0x8,
		UsageNotValid = 0x10,
		UntrustedRoot = 0x20,
		RevocationStatusUnknown = 0x40,
		IncompleteChain = 0x10000,
	}
}

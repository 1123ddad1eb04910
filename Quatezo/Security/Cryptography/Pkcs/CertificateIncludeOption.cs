namespace Quatezo.Security.Cryptography.Pkcs
{
	/// <summary>
	/// Which certificates a signed message carries.
	/// </summary>
	internal enum CertificateIncludeOption
	{
		/// <summary>The certificates as they were set.</summary>
		Unchanged = 0,
		/// <summary>None.</summary>
		None = 1,
		/// <summary>Each signer's certificate chain without its root.</summary>
		ExcludeRoot = 4,
	}
}

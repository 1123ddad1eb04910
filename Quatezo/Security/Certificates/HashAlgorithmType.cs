namespace Quatezo.Security.Certificates
{
	/// <summary>
	/// Hash algorithms for signatures.
	/// </summary>
	public enum HashAlgorithmType
	{
		MD5,
		SHA1,
		SHA256,
		SHA384,
		SHA512,
	}
}

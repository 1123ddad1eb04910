namespace Quatezo.Security.Cryptography.Pkcs
{
	/// <summary>
	/// Signing options.
	/// </summary>
	internal enum SigningOptions
	{
		/// <summary>Signs the content with the signed attributes content type, signing time,
		/// message digest and S/MIME capabilities.</summary>
		Default,
	}
}

namespace Quatezo.Security
{
	/// <summary>
	/// Creates cryptographic objects by name.
	/// </summary>
	internal static class CryptoFactory
	{
		/// <summary>
		/// The object CryptoConfig makes for the name; when there is none, null, or with
		/// throwOnError an exception.
		/// </summary>
		public static object CreateFromName(string name, bool throwOnError)
		{
			object created = System.Security.Cryptography.CryptoConfig.CreateFromName(name);
			if (created == null && throwOnError)
			{
				throw new System.Security.Cryptography.CryptographicException("Unknown cryptographic algorithm: " + name);
			}
			return created;
		}
	}
}

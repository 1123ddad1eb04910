namespace Quatezo.Security
{
	/// <summary>
	/// Settings of the security classes.
	/// </summary>
	internal static class SecuritySettings
	{
		private static bool fipsAlgorithmsOnly = System.Security.Cryptography.CryptoConfig.AllowOnlyFipsAlgorithms;

		/// <summary>
		/// When set, the framework's CryptoServiceProvider classes do the checks; it starts as the
		/// system's FIPS policy.
		/// </summary>
		public static bool FipsAlgorithmsOnly
		{
			get { return fipsAlgorithmsOnly; }
			set { fipsAlgorithmsOnly = value; }
		}
	}
}

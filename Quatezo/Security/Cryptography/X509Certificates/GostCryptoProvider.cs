namespace Quatezo.Security.Cryptography.X509Certificates
{
	using System;
	using System.Runtime.InteropServices;
	using System.Security.Cryptography;

	/// <summary>
	/// The GOST R 34.10-2001 provider of the system (Windows only).
	/// </summary>
	internal static class GostCryptoProvider
	{
		private const int ProvGost2001 = 75;
		private const uint VerifyContext = 0xF0000000;

		/// <summary>
		/// A handle of the default provider of type PROV_GOST_2001_DH, without a key container.
		/// </summary>
		public static IntPtr AcquireContext()
		{
			IntPtr provider;
			if (!CryptAcquireContext(out provider, null, null, ProvGost2001, VerifyContext))
			{
				throw new CryptographicException(string.Format("No GOST cryptographic provider ({0}).", Marshal.GetLastWin32Error()));
			}
			return provider;
		}

		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern bool CryptAcquireContext(out IntPtr provider, string container, string providerName, int providerType, uint flags);
	}
}

namespace Quatezo.Security.Cryptography.X509Certificates
{
	using System;
	using System.Runtime.InteropServices;

	/// <summary>
	/// crypt32's simplified message functions (Windows only).
	/// </summary>
	internal static class Quatezo_TC
	{
		/// <summary>
		/// CRYPT_ENCRYPT_MESSAGE_PARA
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		internal struct Quatezo_DD
		{
			public int Quatezo_JOD;
			public int Quatezo_XOD;
			public IntPtr Quatezo_YOD;
			public CRYPT_ALGORITHM_IDENTIFIER Quatezo_ZOD;
			public IntPtr pvEncryptionAuxInfo;
			public int dwFlags;
			public int dwInnerContentType;
		}

		[StructLayout(LayoutKind.Sequential)]
		internal struct CRYPT_ALGORITHM_IDENTIFIER
		{
			[MarshalAs(UnmanagedType.LPStr)]
			public string Quatezo_VOD;
			public int cbParameters;
			public IntPtr pbParameters;
		}

		/// <summary>
		/// CRYPT_DECRYPT_MESSAGE_PARA
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		internal struct Quatezo_ED
		{
			public int Quatezo_JOD;
			public int Quatezo_CPD;
			public int Quatezo_DPD;
			public IntPtr Quatezo_EPD;
			public int Quatezo_P7C;
		}

		[DllImport("crypt32.dll", SetLastError = true)]
		internal static extern int CryptEncryptMessage(ref Quatezo_DD encryptPara, int recipientCount, IntPtr[] recipientCertificates, byte[] toBeEncrypted, int toBeEncryptedLength, byte[] encryptedBlob, ref int encryptedBlobLength);

		[DllImport("crypt32.dll", SetLastError = true)]
		internal static extern int CryptDecryptMessage(ref Quatezo_ED decryptPara, byte[] encryptedBlob, int encryptedBlobLength, byte[] decrypted, ref int decryptedLength, IntPtr exchangeCertificate);
	}
}

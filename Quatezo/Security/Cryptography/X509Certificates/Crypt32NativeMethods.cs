/*
 * Declares the crypt32 structures and the two simplified-message calls that encrypt a byte buffer
 * to a set of recipient certificates and decrypt it again. The structs use sequential layout so
 * the marshaller passes their fields in the order the native structs expect.
 */
namespace Quatezo.Security.Cryptography.X509Certificates
{
	using System;
	using System.Runtime.InteropServices;

	/// <summary>
	/// crypt32's simplified message functions (Windows only).
	/// </summary>
	internal static class Crypt32NativeMethods
	{
		/// <summary>
		/// CRYPT_ENCRYPT_MESSAGE_PARA
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		internal struct CRYPT_ENCRYPT_MESSAGE_PARA
		{
			/// <summary>
			/// The caller sets this to the struct's marshalled size, e.g. from Marshal.SizeOf, as
			/// crypt32 expects in its parameter structs.
			/// </summary>
			public int cbSize;
			public int dwMsgEncodingType;
			public IntPtr hCryptProv;
			public CRYPT_ALGORITHM_IDENTIFIER ContentEncryptionAlgorithm;
			public IntPtr pvEncryptionAuxInfo;
			public int dwFlags;
			public int dwInnerContentType;
		}

		[StructLayout(LayoutKind.Sequential)]
		internal struct CRYPT_ALGORITHM_IDENTIFIER
		{
			/// <summary>
			/// Marshalled as an ANSI string pointer, because the native field is a char* object
			/// identifier.
			/// </summary>
			[MarshalAs(UnmanagedType.LPStr)]
			public string pszObjId;
			public int cbParameters;
			public IntPtr pbParameters;
		}

		/// <summary>
		/// CRYPT_DECRYPT_MESSAGE_PARA
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		internal struct CRYPT_DECRYPT_MESSAGE_PARA
		{
			public int cbSize;
			public int dwMsgAndCertEncodingType;
			public int cCertStore;
			public IntPtr rghCertStore;
			public int dwFlags;
		}

		/// <summary>
		/// Returns nonzero on success; on failure the error code is read with
		/// Marshal.GetLastWin32Error because SetLastError is set. In crypt32, passing a null output
		/// buffer with the length by reference returns the size needed.
		/// </summary>
		[DllImport("crypt32.dll", SetLastError = true)]
		internal static extern int CryptEncryptMessage(ref CRYPT_ENCRYPT_MESSAGE_PARA encryptPara, int recipientCount, IntPtr[] recipientCertificates, byte[] toBeEncrypted, int toBeEncryptedLength, byte[] encryptedBlob, ref int encryptedBlobLength);

		[DllImport("crypt32.dll", SetLastError = true)]
		internal static extern int CryptDecryptMessage(ref CRYPT_DECRYPT_MESSAGE_PARA decryptPara, byte[] encryptedBlob, int encryptedBlobLength, byte[] decrypted, ref int decryptedLength, IntPtr exchangeCertificate);
	}
}

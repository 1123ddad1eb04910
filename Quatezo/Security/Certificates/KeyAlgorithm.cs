namespace Quatezo.Security.Certificates
{
	/// <summary>
	/// Public key algorithms.
	/// </summary>
	internal enum KeyAlgorithm
	{
		/// <summary>Unknown.</summary>
		Unknown,
		/// <summary>RSA</summary>
		Rsa,
		/// <summary>DSA</summary>
		Dsa,
		/// <summary>GOST R 34.10-2001</summary>
		Gost,
	}
}

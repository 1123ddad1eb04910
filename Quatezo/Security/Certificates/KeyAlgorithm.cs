namespace Quatezo.Security.Certificates
{
	/// <summary>
	/// Public key algorithms.
	/// </summary>
	internal enum KeyAlgorithm
	{
		/// <summary>Unknown.</summary>
		A,
		/// <summary>RSA</summary>
		B,
		/// <summary>DSA</summary>
		C,
		/// <summary>GOST R 34.10-2001</summary>
		D,
	}
}

namespace Quatezo.Security.Certificates
{
	/// <summary>
	/// Key usage flags of an issued certificate (the bits of X509KeyUsageFlags).
	/// </summary>
	[System.Flags]
	internal enum KeyUsageFlags
	{
		/// <summary>digitalSignature</summary>
		DigitalSignature = 0x80,
		/// <summary>keyEncipherment</summary>
		KeyEncipherment = 0x20,
	}
}

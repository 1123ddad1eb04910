namespace Quatezo.Net.Mail
{
	/// <summary>
	/// Symmetric ciphers for an S/MIME encrypted body.
	/// </summary>
	public enum MessageEncryptionAlgorithm
	{
		TripleDES,
		DES,
		RC2_40,
		RC2_64,
		RC2_128,
		AES128,
		AES192,
		AES256,
	}
}

namespace Quatezo.Security.Certificates
{
	/// <summary>
	/// Finds the certificate (with its chain) of a signer or recipient.
	/// </summary>
	internal interface Quatezo_AG
	{
		/// <summary>
		/// The chain of the identified certificate, or null when it is not found.
		/// </summary>
		Quatezo_CC Quatezo_Z2B(SubjectIdentifier identifier, Quatezo_OC extraStore);
	}
}

namespace Quatezo.Security.Certificates
{
	/// <summary>
	/// Certificate stores searched for signers and recipients.
	/// </summary>
	internal enum CertificateStoreLocation
	{
		/// <summary>The current user's other people (AddressBook).</summary>
		CurrentUserAddressBook = 1,
		/// <summary>The current user's personal store (My).</summary>
		CurrentUserPersonal = 5,
		/// <summary>The machine's personal store (My).</summary>
		LocalMachinePersonal = 7,
	}
}

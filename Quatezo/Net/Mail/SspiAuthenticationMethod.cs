namespace Quatezo.Net.Mail
{
	/// <summary>
	/// The SSPI package a mail client logs in with. Auto picks the best one the server offers.
	/// </summary>
	public enum SspiAuthenticationMethod
	{
		Auto = 0,
		Ntlm = 1,
		Kerberos = 2,
		Negotiate = 3
	}
}

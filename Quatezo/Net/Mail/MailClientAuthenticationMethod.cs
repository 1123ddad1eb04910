namespace Quatezo.Net.Mail
{
	/// <summary>
	/// How a mail client logs in. Auto picks the best method the server offers.
	/// </summary>
	public enum MailClientAuthenticationMethod
	{
		Auto = 0,
		/// <summary>The protocol's own plain login: IMAP LOGIN, POP3 USER and PASS.</summary>
		ClearText = 1,
		/// <summary>POP3 APOP.</summary>
		Apop = 2,
		Plain = 3,
		Login = 4,
		CramMD5 = 5,
		DigestMD5 = 6
	}
}

namespace Quatezo.Net.Mail
{
	/// <summary>
	/// The stage a progress event reports. Connected is the default value, and its events carry no
	/// byte counts.
	/// </summary>
	public enum MailClientTransferState
	{
		Connected = 0,
		Sending = 1,
		Receiving = 2
	}
}

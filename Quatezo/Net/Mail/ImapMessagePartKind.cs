namespace Quatezo.Net.Mail
{
	/// <summary>
	/// The role of a part in an IMAP body structure.
	/// </summary>
	public enum ImapMessagePartKind
	{
		None = 0,
		Text = 1,
		Attachment = 2,
		LinkedResource = 3
	}
}

using System;

namespace Quatezo.Net.Mail
{
	/// <summary>
	/// The system flags of an IMAP message; Keywords tells that it also has keywords.
	/// </summary>
	[Flags]
	public enum ImapMessageFlags
	{
		None = 0,
		Answered = 0x1,
		Deleted = 0x2,
		Draft = 0x4,
		Flagged = 0x8,
		Recent = 0x10,
		Seen = 0x20,
		Keywords = 0x40
	}
}

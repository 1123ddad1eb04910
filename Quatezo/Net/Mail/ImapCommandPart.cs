namespace Quatezo.Net.Mail
{
	/// <summary>
	/// The opening and closing parenthesis of a group in an IMAP command. The two instances are
	/// compared by reference, so a string "(" in a command is never taken for one.
	/// </summary>
	internal sealed class ImapCommandPart
	{
		public static readonly ImapCommandPart Begin = new ImapCommandPart("(");
		public static readonly ImapCommandPart End = new ImapCommandPart(")");

		private readonly string text;

		private ImapCommandPart(string text)
		{
			this.text = text;
		}

		public override string ToString()
		{
			return text;
		}
	}
}

using System;

namespace Quatezo.Net.Mail
{
	/// <summary>
	/// An IMAP folder, as <see cref="ImapClient.ListMailboxes"/> lists it or as
	/// <see cref="ImapClient.CurrentFolder"/> holds the selected one.
	/// </summary>
	[Serializable]
	public class Mailbox
	{
		private readonly string name;
		private readonly string levelsDelimiter;
		private readonly bool listed;
		private readonly bool selected;
		private readonly ImapMessageFlags supportedFlags;
		private readonly ImapMessageFlags permanentFlags;
		internal int messageCount;

		/// <summary>A folder from LIST, with its hierarchy delimiter (null when the server has none).</summary>
		internal Mailbox(string name, string levelsDelimiter)
		{
			this.name = name;
			this.levelsDelimiter = levelsDelimiter;
			listed = true;
		}

		/// <summary>The folder SELECT opened, with its FLAGS, PERMANENTFLAGS and EXISTS.</summary>
		internal Mailbox(string name, ImapMessageFlags supportedFlags, ImapMessageFlags permanentFlags, int messageCount)
		{
			this.name = name;
			this.supportedFlags = supportedFlags;
			this.permanentFlags = permanentFlags;
			this.messageCount = messageCount;
			selected = true;
		}

		public string Name
		{
			get { return name; }
		}

		public string LevelsDelimiter
		{
			get
			{
				if (!listed) throw new InvalidOperationException(ImapStrings.LevelsDelimiterUnavailable);
				return levelsDelimiter;
			}
		}

		/// <summary>The number of messages in the selected folder, kept up to date while it stays selected.</summary>
		public int MessageCount
		{
			get { return messageCount; }
		}

		public ImapMessageFlags SupportedFlags
		{
			get
			{
				if (!selected) throw new InvalidOperationException(ImapStrings.FlagsUnavailable);
				return supportedFlags;
			}
		}

		/// <summary>The flags the server keeps; <see cref="ImapMessageFlags.Keywords"/> when new keywords can be kept too.</summary>
		public ImapMessageFlags PermanentFlags
		{
			get
			{
				if (!selected) throw new InvalidOperationException(ImapStrings.FlagsUnavailable);
				return permanentFlags;
			}
		}

		public override string ToString()
		{
			return name;
		}
	}
}

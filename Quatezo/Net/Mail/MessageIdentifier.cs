using System;
using System.IO;
using System.Text;

namespace Quatezo.Net.Mail
{
	/// <summary>
	/// A message identifier (RFC 5322 3.6.4: msg-id), as in the Message-ID, Content-ID, In-Reply-To
	/// and References headers. ToString gives it in angle brackets.
	/// </summary>
	[Serializable]
	public sealed class MessageIdentifier : IMailHeader
	{
		private readonly string id;

		/// <summary>
		/// Takes an identifier with or without its angle brackets.
		/// </summary>
		/// <exception cref="MimeException">The text holds no identifier.</exception>
		public MessageIdentifier(string messageId)
		{
			if (messageId == null) throw new ArgumentNullException("messageId");
			id = ((MessageIdentifier) Parse(new PString(messageId), false)).id;
		}

		private MessageIdentifier(StringBuilder id)
		{
			this.id = id.ToString();
		}

		public override string ToString()
		{
			return "<" + id + ">";
		}

		public void Encode(TextWriter writer)
		{
			writer.Write(ToString());
		}

		/// <summary>
		/// Reads one identifier: "&lt;id&gt;", or (obsolete form) a word without brackets. White
		/// space inside the brackets is dropped. With whole set, only CFWS may follow it.
		/// </summary>
		internal static IMailHeader Parse(PString reader, bool whole)
		{
			reader.ParseCharacter();
			if (reader.Eof) throw new MimeException("Message identifier expected.");
			StringBuilder id = new StringBuilder();
			if (reader.Current == '<')
			{
				reader.ReadCharacter();
				while (!reader.Eof && reader.Current != '>')
				{
					char ch = reader.ReadCharacter();
					if (!char.IsWhiteSpace(ch)) id.Append(ch);
				}
				reader.SkipOptional('>');
			}
			else
			{
				while (!reader.Eof && " \t\r\n,;(<".IndexOf(reader.Current) < 0)
					id.Append(reader.ReadCharacter());
			}
			if (whole)
			{
				reader.ParseCharacter();
				if (!reader.Eof) throw new MimeException("Unexpected text after the message identifier.");
			}
			return new MessageIdentifier(id);
		}
	}
}

using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;

namespace Quatezo.Net.Mail
{
	/// <summary>
	/// An address list (RFC 5322 3.4): mailboxes with display names, quoted or in encoded words,
	/// groups (whose members are listed on their own) and comments; a trailing comment serves as the
	/// display name of a bare address.
	/// </summary>
	[Serializable]
	public sealed class MailAddressCollection : MailHeaderValueCollection, IEnumerable<MailAddress>
	{
		public MailAddressCollection()
			: base(typeof (MailAddress))
		{
		}

		private MailAddressCollection(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// Reads an address list such as "Joe &lt;joe@example.com&gt;, ann@example.com".
		/// </summary>
		public static implicit operator MailAddressCollection(string addresses)
		{
			if (addresses == null) throw new ArgumentNullException("addresses");
			return Parse(addresses);
		}

		public int Add(MailAddress address)
		{
			if (address == null) throw new ArgumentNullException("address");
			return _Add_(address);
		}

		public new MailAddress this[int index]
		{
			get { return (MailAddress) base[index]; }
		}

		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();
			foreach (MailAddress address in this)
			{
				if (builder.Length > 0) builder.Append(", ");
				builder.Append(address.ToString());
			}
			return builder.ToString();
		}

		IEnumerator<MailAddress> IEnumerable<MailAddress>.GetEnumerator()
		{
			return EnumerableHelper.As<MailAddress>(GetEnumerator());
		}

		internal static MailAddressCollection Parse(string text)
		{
			MailAddressCollection result = new MailAddressCollection();
			foreach (string item in Split(text))
			{
				MailAddress address = ParseMailbox(new PString(item));
				if (address != null) result._Add_(address);
			}
			return result;
		}

		/// <summary>
		/// Cuts the list at each ',' or ';' outside quotes, comments and angle brackets.
		/// </summary>
		private static List<string> Split(string text)
		{
			List<string> items = new List<string>();
			int start = 0, comment = 0;
			bool quoted = false, angle = false;
			for (int i = 0; i < text.Length; i++)
			{
				char ch = text[i];
				if (ch == '\\' && (quoted || comment > 0)) i++;
				else if (quoted) quoted = ch != '"';
				else if (ch == '(') comment++;
				else if (ch == ')' && comment > 0) comment--;
				else if (comment > 0) continue;
				else if (ch == '"') quoted = true;
				else if (ch == '<') angle = true;
				else if (ch == '>') angle = false;
				else if ((ch == ',' || ch == ';') && !angle)
				{
					items.Add(text.Substring(start, i - start));
					start = i + 1;
				}
			}
			items.Add(text.Substring(start));
			return items;
		}

		/// <summary>
		/// Reads one mailbox: [group-name ":"] [phrase] "&lt;" addr-spec "&gt;", or an addr-spec
		/// with an optional comment after it. Null when the item holds no address.
		/// </summary>
		private static MailAddress ParseMailbox(PString reader)
		{
			reader.ParseCharacter();
			int start = reader.Position;
			string phrase = ReadPhrase(reader);
			if (reader.Current == ':')
			{
				reader.ReadCharacter();
				reader.ParseCharacter();
				start = reader.Position;
				phrase = ReadPhrase(reader);
			}
			string displayName = null;
			if (reader.Current == '<')
			{
				displayName = phrase;
			}
			else
			{
				reader.Position = start;
			}
			AddressSpecification mailbox = AddressSpecification.Parse(reader);
			if (mailbox == null || mailbox.IsEmpty) return null;
			reader.SkipWhiteSpace();
			if (displayName == null && reader.Current == '(') displayName = reader.ReadComment().Trim();
			return new MailAddress(mailbox.ToString(), displayName == null || displayName.Length == 0 ? null : MailHeader.DecodeMimeHeader(displayName));
		}

		/// <summary>
		/// Reads atoms, quoted strings and dots up to any other character, joined by single spaces.
		/// </summary>
		private static string ReadPhrase(PString reader)
		{
			StringBuilder phrase = new StringBuilder();
			while (!reader.Eof)
			{
				string word;
				if (reader.Current == '"') word = reader.ReadQuotedString().ToString();
				else if (PString.IsAtomCharacter(reader.Current)) word = reader.ReadAtom().ToString();
				else if (reader.Current == '.') word = reader.ReadCharacter().ToString();
				else break;
				if (phrase.Length > 0 && word != ".") phrase.Append(' ');
				phrase.Append(word);
				reader.ParseCharacter();
			}
			return phrase.ToString();
		}
	}
}

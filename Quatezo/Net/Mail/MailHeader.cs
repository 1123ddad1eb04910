using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Quatezo.Net.Mail
{
	/// <summary>
	/// One header field. A value given as text is read by the field's name: dates give a
	/// MailDateTime, address fields a MailAddressCollection (Sender a MailAddress), message-ID
	/// fields a MessageIdentifier or MessageIdentifierCollection, Content-Type a ContentType,
	/// Subject, Comments and Content-Description their decoded text; text that does not parse,
	/// and the value of any other field, stays as it was given.
	/// </summary>
	[Serializable]
	public class MailHeader
	{
		private readonly string name;
		private readonly object value;

		public MailHeader(string name, object value)
		{
			if (name == null) throw new ArgumentNullException("name");
			this.name = name;
			string text = value as string;
			this.value = text != null ? Parse(name, text) : value;
		}

		public string Name
		{
			get { return name; }
		}

		public object Value
		{
			get { return value; }
		}

		public override string ToString()
		{
			return value == null ? "" : value.ToString();
		}

		private static object Parse(string name, string text)
		{
			try
			{
				switch (name.ToLowerInvariant())
				{
					case "date":
					case "resent-date":
						return MailDateTime.Parse(text);
					case "from":
					case "to":
					case "cc":
					case "bcc":
					case "reply-to":
					case "resent-from":
					case "resent-to":
					case "resent-cc":
					case "resent-bcc":
						return MailAddressCollection.Parse(text);
					case "sender":
					case "resent-sender":
						MailAddressCollection addresses = MailAddressCollection.Parse(text);
						return addresses.Count > 0 ? addresses[0] : text;
					case "message-id":
					case "resent-message-id":
					case "content-id":
						return MessageIdentifier.Parse(new PString(text), true);
					case "in-reply-to":
					case "references":
						return MessageIdentifierCollection.Parse(new PString(text));
					case "content-type":
						return new ContentType(text);
					case "content-transfer-encoding":
						return ContentTransferEncoding.Parse(text);
					case "subject":
					case "comments":
					case "content-description":
						return DecodeMimeHeader(text);
				}
			}
			catch (MimeException)
			{
			}
			return text;
		}

		private static bool IsText(string name)
		{
			return string.Equals(name, "Subject", StringComparison.OrdinalIgnoreCase) || string.Equals(name, "Comments", StringComparison.OrdinalIgnoreCase)
				|| string.Equals(name, "Content-Description", StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Writes "Name: value" and CRLF. Structured values write themselves; text goes in RFC 2047
		/// encoded words when it is not ASCII, or when decoded text holds "=?".
		/// </summary>
		internal void Encode(HeaderWriter writer)
		{
			writer.Write(name);
			writer.Write(": ");
			IMailHeader structured = value as IMailHeader;
			string text = value as string ?? ToString();
			if (structured != null)
				structured.Encode(writer);
			else if (!MimeUtils.IsAscii(text) || IsText(name) && text.IndexOf("=?", StringComparison.Ordinal) >= 0)
				HeaderWordWriter.WriteEncodedWords(writer, writer, text);
			else
				writer.Write(text);
			writer.WriteLine();
		}

		private static readonly Regex EncodedWord = new Regex(@"=\?([^?\s]+)\?([BbQq])\?([^?\s]*)\?=", RegexOptions.CultureInvariant);

		/// <summary>
		/// Decodes the RFC 2047 encoded words in the text, B and Q, in any charset the system knows.
		/// White space between two encoded words is dropped, and adjacent words in one charset are
		/// decoded together, so a character split between them comes out whole. A word in an
		/// unknown charset or with broken base64 stays as it is.
		/// </summary>
		public static string DecodeMimeHeader(string text)
		{
			if (text == null || text.IndexOf("=?", StringComparison.Ordinal) < 0) return text;
			StringBuilder result = new StringBuilder();
			MemoryStream pending = new MemoryStream();
			Encoding pendingCharset = null;
			int position = 0;
			bool afterWord = false;
			foreach (Match match in EncodedWord.Matches(text))
			{
				string between = text.Substring(position, match.Index - position);
				Encoding charset = MimeUtils.GetEncoding(match.Groups[1].Value);
				byte[] bytes = charset == null ? null : DecodeWord(match.Groups[2].Value, match.Groups[3].Value);
				if (!afterWord || between.Trim().Length > 0 || bytes == null || !charset.Equals(pendingCharset))
				{
					Flush(result, pending, pendingCharset);
					if (!(afterWord && between.Trim().Length == 0 && bytes != null)) result.Append(between);
				}
				position = match.Index + match.Length;
				if (bytes == null)
				{
					result.Append(match.Value);
					afterWord = false;
					continue;
				}
				pending.Write(bytes, 0, bytes.Length);
				pendingCharset = charset;
				afterWord = true;
			}
			Flush(result, pending, pendingCharset);
			result.Append(text, position, text.Length - position);
			return result.ToString();
		}

		private static void Flush(StringBuilder result, MemoryStream pending, Encoding charset)
		{
			if (pending.Length == 0) return;
			result.Append(charset.GetString(pending.GetBuffer(), 0, (int) pending.Length));
			pending.SetLength(0);
		}

		private static byte[] DecodeWord(string encoding, string text)
		{
			if (encoding == "B" || encoding == "b")
			{
				try
				{
					return Convert.FromBase64String(text.PadRight((text.Length + 3) / 4 * 4, '='));
				}
				catch (FormatException)
				{
					return null;
				}
			}
			MemoryStream bytes = new MemoryStream();
			MimeUtils.DecodeEscapes(text, '=', true, bytes);
			return bytes.ToArray();
		}
	}
}

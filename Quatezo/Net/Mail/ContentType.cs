/*
 * Parses and writes a Content-Type style header value: a lowercased media type plus an ordered
 * list of name/value parameters. The constructor tokenizes the text into raw pairs, then
 * JoinExtendedParameters merges RFC 2231 pieces into plain-named values and fills the parameter
 * list. GetParameter and SetParameter read and replace entries in that list. Encode writes them
 * back, choosing a token, a quoted string or the RFC 2231 percent form for each value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Quatezo.Net.Mail
{
	/// <summary>
	/// A Content-Type value (RFC 2045 5.1): the media type and its parameters. Parameter values in
	/// the RFC 2231 form (charset, language, continuations) are read decoded, and non-ASCII values
	/// are written in that form.
	/// </summary>
	[Serializable]
	public sealed class ContentType : IMailHeader
	{
		private readonly string mediaType;
		private readonly List<KeyValuePair<string, string>> parameters = new List<KeyValuePair<string, string>>();

		/// <summary>
		/// Parses "type/subtype; name=value; ..."; a value without a subtype (as in a
		/// Content-Disposition) is taken as it is.
		/// </summary>
		/// <exception cref="MimeException">No media type is given.</exception>
		public ContentType(string contentType)
		{
			if (contentType == null) throw new ArgumentNullException("contentType");
			PString reader = new PString(contentType);
			reader.ParseCharacter();
			string type = ReadToken(reader, "/;");
			reader.ParseCharacter();
			if (reader.Current == '/')
			{
				reader.ReadCharacter();
				reader.ParseCharacter();
				type += "/" + ReadToken(reader, ";");
			}
			// "text/" fails here, while a bare "attachment" with no slash is accepted as the whole
			// type.
			if (type.Length == 0 || type.EndsWith("/", StringComparison.Ordinal)) throw new MimeException("Invalid content type '" + contentType + "'.");
			mediaType = type.ToLowerInvariant();

			List<KeyValuePair<string, string>> read = new List<KeyValuePair<string, string>>();
			while (true)
			{
				reader.ParseCharacter(';');
				if (reader.Eof) break;
				int start = reader.Position;
				string name = ReadToken(reader, "=;").ToLowerInvariant();
				reader.ParseCharacter();
				if (reader.Current != '=' || name.Length == 0)
				{
					// Not a parameter: skipped up to the next ';'.
					if (reader.Position == start) reader.ReadCharacter();
					// The one-character read above guarantees progress: a segment such as "=x" or
					// one starting with '(' gives ReadToken nothing to take, and without that read
					// the loop would never move.
					continue;
				}
				reader.ReadCharacter();
				reader.ParseCharacter();
				string value = reader.Current == '"' ? reader.ReadQuotedString().ToString() : ReadToken(reader, ";");
				read.Add(new KeyValuePair<string, string>(name, value));
			}
			JoinExtendedParameters(read);
		}

		public string MediaType
		{
			get { return mediaType; }
		}

		public string CharSet
		{
			get { return GetParameter("charset"); }
		}

		public string Name
		{
			get { return GetParameter("name"); }
		}

		internal string GetParameter(string name)
		{
			// Comparison is ordinal and parsed names are stored lowercased, so a lookup must use a
			// lowercase name; the first match wins.
			foreach (KeyValuePair<string, string> parameter in parameters)
				if (parameter.Key == name) return parameter.Value;
			return null;
		}

		internal void SetParameter(string name, string value)
		{
			// Every entry under the name is removed and any new value is appended at the end, so
			// replacing a parameter moves it last; a null value only removes it.
			parameters.RemoveAll(p => p.Key == name);
			if (value != null) parameters.Add(new KeyValuePair<string, string>(name, value));
		}

		public void Encode(TextWriter writer)
		{
			writer.Write(mediaType);
			foreach (KeyValuePair<string, string> parameter in parameters)
			{
				writer.Write("; ");
				string value = parameter.Value;
				if (!MimeUtils.IsAscii(value))
				{
					// RFC 2231: name*=utf-8''percent-encoded
					writer.Write(parameter.Key);
					writer.Write("*=utf-8''");
					foreach (byte b in Encoding.UTF8.GetBytes(value))
					{
						// Only ASCII letters, digits and these marks pass through; every other
						// byte becomes %XX, so "é" (UTF-8 C3 A9) is written as %C3%A9 and a space
						// as %20.
						if (b < 128 && (char.IsLetterOrDigit((char) b) || "!#$&+-.^_`|~".IndexOf((char) b) >= 0)) writer.Write((char) b);
						else writer.Write("%" + b.ToString("X2", CultureInfo.InvariantCulture));
					}
					continue;
				}
				writer.Write(parameter.Key);
				writer.Write('=');
				// IsToken rejects the empty string, so an empty value is written quoted.
				writer.Write(IsToken(value) ? value : MimeUtils.Quote(value, '"', '"'));
			}
		}

		public override string ToString()
		{
			StringWriter writer = new StringWriter(CultureInfo.InvariantCulture);
			Encode(writer);
			return writer.ToString();
		}

		/// <summary>
		/// Reads up to white space, '(', '"' or one of the stop characters.
		/// </summary>
		private static string ReadToken(PString reader, string stops)
		{
			StringBuilder token = new StringBuilder();
			// Whitespace, '(' and '"' always end a token and are left unread for the caller.
			while (!reader.Eof && " \t\r\n(\"".IndexOf(reader.Current) < 0 && stops.IndexOf(reader.Current) < 0)
				token.Append(reader.ReadCharacter());
			return token.ToString();
		}

		private static bool IsToken(string value)
		{
			if (value.Length == 0) return false;
			foreach (char ch in value)
				if (ch <= ' ' || ch >= 127 || "()<>@,;:\\\"/[]?=".IndexOf(ch) >= 0) return false;
			return true;
		}

		/// <summary>
		/// Joins RFC 2231 parameters ("name*", "name*0", "name*1*" ...) into one decoded value under
		/// the plain name, which they replace; names and file names in RFC 2047 encoded words are
		/// decoded too.
		/// </summary>
		private void JoinExtendedParameters(List<KeyValuePair<string, string>> read)
		{
			SortedDictionary<int, KeyValuePair<string, string>> sections;
			Dictionary<string, SortedDictionary<int, KeyValuePair<string, string>>> extended = new Dictionary<string, SortedDictionary<int, KeyValuePair<string, string>>>();
			foreach (KeyValuePair<string, string> parameter in read)
			{
				int star = parameter.Key.IndexOf('*');
				if (star < 0)
				{
					string value = parameter.Value;
					if (parameter.Key == "name" || parameter.Key == "filename") value = MailHeader.DecodeMimeHeader(value);
					// When a plain name repeats, the first value is kept.
					if (GetParameter(parameter.Key) == null) parameters.Add(new KeyValuePair<string, string>(parameter.Key, value));
					continue;
				}
				string name = parameter.Key.Substring(0, star);
				string rest = parameter.Key.Substring(star + 1);
				bool encoded = rest.EndsWith("*", StringComparison.Ordinal) || rest.Length == 0;
				int section;
				// A bare "name*" or a non-numeric section gives section 0; a repeated section
				// number keeps the last value read.
				if (!int.TryParse(rest.TrimEnd('*'), NumberStyles.None, CultureInfo.InvariantCulture, out section)) section = 0;
				if (!extended.TryGetValue(name, out sections)) extended[name] = sections = new SortedDictionary<int, KeyValuePair<string, string>>();
				// The key records only whether the section is encoded: "*" for encoded, empty for
				// a plain piece.
				sections[section] = new KeyValuePair<string, string>(encoded ? "*" : "", parameter.Value);
			}
			foreach (KeyValuePair<string, SortedDictionary<int, KeyValuePair<string, string>>> entry in extended)
			{
				Encoding charset = null;
				MemoryStream bytes = new MemoryStream();
				// SortedDictionary yields sections by number, so "name*1" read before "name*0"
				// still joins in order.
				foreach (KeyValuePair<string, string> section in entry.Value.Values)
				{
					string value = section.Value;
					if (section.Key.Length == 0)
					{
						byte[] plain = Encoding.UTF8.GetBytes(value);
						bytes.Write(plain, 0, plain.Length);
						continue;
					}
					if (charset == null)
					{
						// Only the first encoded section with two apostrophes supplies the
						// charset, and its language field is dropped: in "utf-8'en'a%20b" only
						// "a%20b" is kept.
						string[] fields = value.Split(new char[] { '\'' }, 3);
						if (fields.Length == 3)
						{
							charset = MimeUtils.GetEncoding(fields[0]);
							value = fields[2];
						}
					}
					MimeUtils.DecodeEscapes(value, '%', false, bytes);
				}
				// All bytes are decoded with one charset at the end, defaulting to UTF-8;
				// SetParameter then replaces any plain parameter of the same name.
				SetParameter(entry.Key, (charset ?? Encoding.UTF8).GetString(bytes.ToArray()));
			}
		}
	}
}

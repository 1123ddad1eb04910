/*
 * Converts values between .NET form and the text forms used on the IMAP wire: modified UTF-7
 * mailbox names, atoms and quoted strings, flag lists, dates and sequence sets. Every member is
 * static, and the private constructor stops instances, so the only shared state is the read-only
 * SpecialChars and MonthNames constants. ParseInt, ParseUInt and ParseLong return a
 * caller-supplied default instead of throwing, and ParseSequenceSet uses ParseUInt's default of 0
 * as its failure signal. Quote builds on QuoteIfNeeded and QuoteString, and both FormatFlags
 * overloads share AppendFlags.
 */
namespace Quatezo.Net.Mail
{
	using System;
	using System.Text;
	using System.Globalization;
	using System.Collections.Generic;
	
	/// <summary>
	/// This class provides some utility methods
	/// </summary>
	internal sealed class ImapUtils
	{
		/// <summary>
		/// This constructor prevents instantiation of this class
		/// </summary>
		private ImapUtils()
		{
		}

		/// <summary>
		/// This method decodes the unicode strings transmitted in IMAP's modified UTF-7 format
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static string DecodeModifiedUtf7(string value)
		{
			StringBuilder result = new StringBuilder();			
			for (int index=0; index < value.Length; ++index)
			{
				if (value[index] != '&')
				{
					result.Append(value[index]);
				}
				else
				{
					// The search starts at the '&' itself, so a hit is always past index; -1 means
					// the run has no closing '-', and the whole input is then returned undecoded
					// rather than partly decoded.
					int end = value.IndexOf('-', index);
					if (end <= index)
						return value;

					// "&-" is the escape for a literal ampersand.
					if (end == index + 1)
					{
						result.Append('&');
					}
					else
					{
						// Modified base64 uses ',' where standard base64 uses '/', and the encoder
						// strips '=' padding, so padding is restored to a multiple of 4. For
						// example, "AOk" is 3 long, ((3-1)/4+1)*4 = 4, giving "AOk=".
						string encoded = value.Substring(index + 1, end - index - 1).Replace(',', '/');
						encoded = encoded.PadRight(((encoded.Length - 1) / 4 + 1) * 4, '=');
						try
						{
							// If the base64 cannot be read or decoded, the original string is
							// returned unchanged.
							byte[] bytes = Convert.FromBase64String(encoded);
							result.Append(Encoding.BigEndianUnicode.GetString(bytes, 0, bytes.Length));
						}
						catch
						{
							return value;
						}
					}
					// The loop's ++index then moves past the closing '-'.
					index = end;
				}
			}
			return result.ToString();
		}

		/// <summary>
		/// This method encodes the specified unicode string in IMAP's modified UTF-7 format
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static string EncodeModifiedUtf7(string value)
		{
			StringBuilder result = new StringBuilder();
			for (int index = 0; index < value.Length; ++index)
			{
				// Printable ASCII (0x20 to 0x7E) is copied as is. A literal '&' becomes "&-" so
				// the decoder does not read it as the start of a run.
				if (value[index] >= 32 && value[index] < 127)
				{
					result.Append(value[index]);
					if (value[index] == '&')
						result.Append('-');
				}
				else
				{
					// Collects the longest run of non-printable characters so that one base64
					// block covers the whole run.
					int end = index + 1;
					for (; end < value.Length; ++end)
					{
						if (value[end] >= 32 && value[end] < 127)
							break;
					}
					// Example: "é" (U+00E9) gives the big-endian bytes 00 E9, which is base64
					// "AOk=" and is emitted as "&AOk-".
					byte[] buf = Encoding.BigEndianUnicode.GetBytes(value.Substring(index, end - index));
					string encoded= Convert.ToBase64String(buf ,0, buf.Length);
					// Set to end - 1 so the loop increment lands on the first printable character
					// after the run.
					index = end - 1;
					result.Append('&');
					encoded= encoded.TrimEnd(new char[] { '=' }).Replace('/', ',');
					result.Append(encoded);
					result.Append('-');
				}
			}
			return result.ToString();
		}

		/// <summary>
		/// Together with a space, any of these characters makes QuoteIfNeeded quote the value.
		/// </summary>
		private const string SpecialChars = "(){%*\"\\]";

		/// <summary>
		/// This method quotes the specified string value
		/// and returns it back to caller.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static string QuoteString(string value)
		{			
			StringBuilder result = new StringBuilder();
			result.Append('"');
			for(int index=0; index < value.Length; ++index)
			{
				char ch = value[index];
				// Only backslash and double quote are escaped; every other character is copied as
				// is.
				if (ch == '\\' || ch == '\"')
					result.Append('\\');
				result.Append(ch);
			}
			result.Append('"');
			return result.ToString();
		}

		/// <summary>
		/// Returns the value bare when it can be sent as an atom. It is quoted when it contains a
		/// space or a special character, or when it is empty, since an empty atom cannot be
		/// written. It returns null if any character is a control character or not ASCII.
		/// </summary>
		public static string QuoteIfNeeded(string value)
		{
			bool needsQuoting = false;
			for (int index = 0; index < value.Length; ++index)
			{
				if ((value[index] == ' ') || (SpecialChars.IndexOf(value[index]) >= 0))
					needsQuoting = true;
				
				if (value[index] < ' ' || value[index] >= 127)
					return null;
			}

			if (needsQuoting || value.Length == 0)
				value = QuoteString(value);

			return value;
		}

		public static void ValidateKeywords(string[] keywords)
		{
			if (keywords == null)
				return;

			foreach(string keyword in keywords)
			{
				for (int index = 0; index < keyword.Length; ++index)
				{
					// Rejects control characters, space (<= 32), non-ASCII, and a leading
					// backslash, which marks system flags. A null array or an empty keyword
					// passes.
					if ((keyword[index] <= 32) || (keyword[index] >= 127) ||
						(keyword[index] == '\\' &&  index == 0))
					{
						throw new ArgumentException(String.Format("Invalid keyword '{0}'", 
							keyword), "keywords");
					}
				}
			}
		}

		internal static string[] GetKeywords(ImapList list)
		{
			System.Collections.ArrayList keywords = null;
			for (int index=0; index < list.Count; ++index)
			{
				string item = list.GetString(index);
				// Skips null items and system flags, which start with '\'. The method returns
				// null, not an empty array, when no keyword is found.
				if (item != null && !item.StartsWith("\\"))
				{
					if (keywords == null)
						keywords = new System.Collections.ArrayList();
					keywords.Add(item);
				}
			}
			if (keywords == null)
				return null;

			return (string[])keywords.ToArray(typeof(string));
		}

		static readonly string[] MonthNames = new string[]{"Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec"};

		public static string FormatDateTime(MailDateTime dateTime)
		{
			System.TimeSpan ts= dateTime.TimeZone;
			// Adds the zone offset to UTC to get the wall-clock time that is printed next to that
			// offset. Month names come from the fixed array so the output does not depend on
			// culture. Example: 10:00 UTC with offset -05:30 gives 04:30; Hours -5 and Minutes -30
			// give sign '-' and "0530".
			System.DateTime localTime = dateTime.UniversalTime + ts;
			char tzsign = '+';
			if (ts.Ticks < 0)
				tzsign = '-';
			int tzhour = Math.Abs(ts.Hours);
			int tzmin = Math.Abs(ts.Minutes);
			return String.Format(CultureInfo.InvariantCulture, "{0:dd}-{1}-{0:yyyy HH:mm:ss} {2}{3:00}{4:00}",
				localTime, MonthNames[localTime.Month-1], tzsign, tzhour, tzmin);

		}

		internal static string FormatByteCount(int count)
		{
			return String.Format(CultureInfo.InvariantCulture, "...{0} bytes...",
				count);
		}

		internal static int ParseInt(string text, int defaultValue)
		{
			try
			{
				// int.Parse here uses the default integer style, which allows a sign and
				// surrounding white space. ParseUInt and ParseLong use NumberStyles.None, so they
				// accept digits only.
				return int.Parse(text, CultureInfo.InvariantCulture);
			}
			catch (FormatException)
			{
				return defaultValue;
			}
			catch (OverflowException)
			{
				return defaultValue;
			}
		}

		internal static uint ParseUInt(string text, uint defaultValue)
		{
			try
			{
				return uint.Parse(text, NumberStyles.None, CultureInfo.InvariantCulture);
			}
			catch (FormatException)
			{
				return defaultValue;
			}
			catch (OverflowException)
			{
				return defaultValue;
			}
		}

		internal static long ParseLong(string text, long defaultValue)
		{
			try
			{
				return long.Parse(text, NumberStyles.None, CultureInfo.InvariantCulture);
			}
			catch (FormatException)
			{
				return defaultValue;
			}
			catch (OverflowException)
			{
				return defaultValue;
			}
		}

		internal static ImapMessageFlags ParseFlags(ImapList list)
		{
			ImapMessageFlags flags = ImapMessageFlags.None;
			for (int index=0; index < list.Count; ++index)
			{
				string item = list.GetString(index);
				if (item == null)
					continue;

				// Matching ignores case. Unknown items are ignored, and "\*" maps to Keywords.
				switch(item.ToUpper(CultureInfo.InvariantCulture))
				{
					case "\\ANSWERED":
						flags |= ImapMessageFlags.Answered;
						break;

					case "\\FLAGGED":
						flags |= ImapMessageFlags.Flagged;
						break;

					case "\\DELETED":
						flags |= ImapMessageFlags.Deleted;
						break;

					case "\\SEEN":
						flags |= ImapMessageFlags.Seen;
						break;

					case "\\DRAFT":
						flags |= ImapMessageFlags.Draft;
						break;

					case "\\RECENT":
						flags |= ImapMessageFlags.Recent;
						break;

					case "\\*":
						flags |= ImapMessageFlags.Keywords;
						break;
				}	
			}
			return flags;
		}

		private static void AppendFlags(StringBuilder builder,
			ImapMessageFlags flags)
		{
			// Only these five flags are written, so Recent and Keywords never appear in the
			// output. Each flag ends with a space, which the FormatFlags overloads trim.
			if ((flags & ImapMessageFlags.Answered) != 0)
				builder.Append(@"\Answered ");

			if ((flags & ImapMessageFlags.Deleted) != 0)
				builder.Append(@"\Deleted ");

			if ((flags & ImapMessageFlags.Draft) != 0)
				builder.Append(@"\Draft ");

			if ((flags & ImapMessageFlags.Flagged) != 0)
				builder.Append(@"\Flagged ");

			if ((flags & ImapMessageFlags.Seen) != 0)
				builder.Append(@"\Seen ");		
		}

		internal static StringBuilder FormatFlags(ImapMessageFlags flags)
		{
			StringBuilder result = new StringBuilder("(");
			AppendFlags(result, flags);
			// Drops the trailing space. Example: Seen|Deleted gives "(\Deleted \Seen)", and no
			// flags give "()".
			if (result.Length > 1)
				result.Length -= 1;

			result.Append(')');
			return result;
		}

		internal static StringBuilder FormatFlags(ImapMessageFlags flags,
			string[] keywords)
		{
			StringBuilder result = new StringBuilder("(");
			AppendFlags(result, flags);
            if (keywords != null)
            {
                for (int index = 0; index < keywords.Length; index++)
                {
                    // Keywords are written as they are, without quoting or validation.
                    result.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{0} ", keywords[index]);
                }
            }
            if (result.Length > 1)
                result.Length -= 1;

			result.Append(')');
			return result;
		}
		/// <summary>
		/// Falls back to QuoteString when QuoteIfNeeded returns null for control or non-ASCII
		/// characters.
		/// </summary>
		internal static string Quote(string value) { return QuoteIfNeeded(value) ?? QuoteString(value); }
		internal static void EnsureCorrectCustomFlags(string[] keywords) { ValidateKeywords(keywords); }

		/// <summary>
		/// Expands comma-separated numbers and first:last ranges into every number they cover. For
		/// example, "2,5:7" gives [2,5,6,7]. Any malformed part throws ImapException.
		/// </summary>
		internal static uint[] ParseSequenceSet(string sequenceSet)
		{
			if (sequenceSet == null || sequenceSet.Length == 0)
				throw new ImapException("Unable to parse server response.",
					MailClientExceptionStatus.ParsingError);

			List<uint> numbers = new List<uint>();
			String[] parts		= sequenceSet.Split(',');
			foreach(String part in parts) 
			{
				if (part.Length == 0)
					throw new ImapException("Unable to parse server response.",
						MailClientExceptionStatus.ParsingError);

				String[] bounds = part.Split(':');
				if (bounds.Length < 1 || bounds.Length > 2)
					throw new ImapException("Unable to parse server response.",
						MailClientExceptionStatus.ParsingError);

				uint first = ParseUInt(bounds[0], 0);
				// ParseUInt returns 0 for '*', empty text or non-digits, and 0 is not a valid
				// number here either, so all of these are rejected.
				if (first <= 0)
					throw new ImapException("Unable to parse server response.",
						MailClientExceptionStatus.ParsingError);

				uint last=0;
				if (bounds.Length == 2) 
				{
					last = ParseUInt(bounds[1], 0);
					if (last <= 0)
						throw new ImapException("Unable to parse server response.",
							MailClientExceptionStatus.ParsingError);
				}
				else
				{
					last = first;
				}

				// Descending ranges such as "7:5" are rejected, not reversed.
				if (first > last)
					throw new ImapException("Unable to parse server response.",
						MailClientExceptionStatus.ParsingError);

				long count = (long)last - first + 1;
				// Keeps the total count within int.MaxValue so the list and the returned array can
				// hold it.
				if (count > int.MaxValue - (long)numbers.Count)
					throw new ImapException("Unable to parse server response.",
						MailClientExceptionStatus.ParsingError);

				// The loop stops when number equals last, not by testing number <= last, so a
				// range ending at uint.MaxValue does not wrap around and loop forever.
				for (uint number = first; ; number++)
				{
					numbers.Add(number);
					if (number == last)
						break;
				}
			}
			
			return numbers.ToArray();
		}
	}
}

/*
 * Pulls the message number and the size or unique id out of a POP3 response line with regular
 * expressions, throwing a Pop3Exception marked InvalidResponse when there is no match.
 */
using System;
using System.Text.RegularExpressions;

namespace Quatezo.Net.Mail
{
	internal static class Pop3ResponseParser
	{
		/// <summary>
		/// The pattern is unanchored, so a digit run, 1 to 8 whitespace characters and a second
		/// digit run anywhere in the text will match; "+OK 2 320" gives 2 and 320. The 9- and
		/// 18-digit limits keep the values within int and long.
		/// </summary>
		static readonly Regex NumberAndSizePattern = new Regex (
			@"([0-9]{1,9})\s{1,8}([0-9]{1,18})");

		static readonly Regex NumberAndIdPattern = new Regex (
			@"([0-9]{1,9})\s{1,8}(\S*)");

		public static void ParseNumberAndSize(string response, out int number, out long size)
		{
			var match = NumberAndSizePattern.Match (response);
			if (!match.Success)
				throw new Pop3Exception ("Unable to parse server response.",
					MailClientExceptionStatus.InvalidResponse);
			number = Convert.ToInt32 (match.Groups[1].Value,
				System.Globalization.CultureInfo.InvariantCulture);
			size = Convert.ToInt64 (match.Groups[2].Value,
				System.Globalization.CultureInfo.InvariantCulture);
		}

		public static void ParseNumberAndUniqueId(string response, out int number, out string uniqueId)
		{
			var match = NumberAndIdPattern.Match (response);
			if (!match.Success)
				throw new Pop3Exception ("Unable to parse server response.",
					MailClientExceptionStatus.InvalidResponse);
			number = Convert.ToInt32 (match.Groups[1].Value,
				System.Globalization.CultureInfo.InvariantCulture);
			uniqueId = match.Groups[2].Value;
		}
	}
}

using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace Quatezo.Net.Mail
{
	/// <summary>
	/// A date as mail headers carry it: a point in time and the zone offset it was written in.
	/// </summary>
	[Serializable]
	public sealed class MailDateTime : IMailHeader
	{
		private readonly DateTime universalTime;
		private readonly TimeSpan timeZone;

		/// <summary>
		/// A local or UTC time; an unspecified one counts as local.
		/// </summary>
		public MailDateTime(DateTime dateTime)
		{
			if (dateTime.Kind == DateTimeKind.Utc)
			{
				universalTime = dateTime;
			}
			else
			{
				timeZone = TimeZoneInfo.Local.GetUtcOffset(dateTime);
				universalTime = DateTime.SpecifyKind(dateTime - timeZone, DateTimeKind.Utc);
			}
		}

		private MailDateTime(DateTime universalTime, TimeSpan timeZone)
		{
			this.universalTime = universalTime;
			this.timeZone = timeZone;
		}

		public DateTime UniversalTime
		{
			get { return universalTime; }
		}

		/// <summary>
		/// The offset from UTC the date was written in.
		/// </summary>
		public TimeSpan TimeZone
		{
			get { return timeZone; }
		}

		/// <summary>
		/// The RFC 5322 form, e.g. "Tue, 1 Jul 2003 10:52:37 +0200".
		/// </summary>
		public override string ToString()
		{
			DateTime local = universalTime + timeZone;
			TimeSpan offset = timeZone.Duration();
			return local.ToString("ddd, d MMM yyyy HH:mm:ss ", CultureInfo.InvariantCulture)
				+ (timeZone < TimeSpan.Zero ? "-" : "+") + offset.Hours.ToString("00", CultureInfo.InvariantCulture) + offset.Minutes.ToString("00", CultureInfo.InvariantCulture);
		}

		public void Encode(TextWriter writer)
		{
			writer.Write(ToString());
		}

		// [day-of-week[,]] day month year hour:minute[:second] [zone]; '-' may join day, month and
		// year as in an IMAP INTERNALDATE ("17-Jul-1996 02:44:25 -0700").
		private static readonly Regex DatePattern = new Regex(
			@"^\s*(?:[A-Za-z]+\s*,?\s*)?(?<day>\d{1,2})(?:\s+|\s*-\s*)(?<month>[A-Za-z]{3})[A-Za-z]*\.?(?:\s+|\s*-\s*)(?<year>\d{2,4})\s+(?<hour>\d{1,2}):(?<minute>\d{1,2})(?::(?<second>\d{1,2}))?(?:\.\d+)?\s*(?<zone>[+-]\d\d:?\d\d|[A-Za-z]+)?",
			RegexOptions.CultureInvariant);

		// The C asctime form: "Tue Jul  1 10:52:37 [zone] 2003".
		private static readonly Regex AsctimePattern = new Regex(
			@"^\s*[A-Za-z]+\s+(?<month>[A-Za-z]{3})[A-Za-z]*\s+(?<day>\d{1,2})\s+(?<hour>\d{1,2}):(?<minute>\d{1,2})(?::(?<second>\d{1,2}))?\s+(?:(?<zone>[+-]\d\d:?\d\d|[A-Za-z]+)\s+)?(?<year>\d{4})",
			RegexOptions.CultureInvariant);

		private const string Months = "janfebmaraprmayjunjulaugsepoctnovdec";

		/// <summary>
		/// Reads an RFC 5322 date and the usual variants: no day of week, no seconds, two- or
		/// three-digit years (RFC 5322 4.3), zone names (UT, GMT, EST ... PDT; other names count
		/// as UTC), comments, IMAP and asctime forms.
		/// </summary>
		/// <exception cref="MimeException">The text is no date.</exception>
		internal static MailDateTime Parse(string text)
		{
			string value = Regex.Replace(text, @"\([^()]*\)", " ");
			Match match = DatePattern.Match(value);
			if (!match.Success) match = AsctimePattern.Match(value);
			int month = Months.IndexOf(match.Groups["month"].Value.ToLowerInvariant(), StringComparison.Ordinal);
			if (!match.Success || month < 0 || month % 3 != 0) throw new MimeException("Invalid date '" + text + "'.");

			int year = int.Parse(match.Groups["year"].Value, CultureInfo.InvariantCulture);
			if (match.Groups["year"].Length == 2) year += year < 50 ? 2000 : 1900;
			else if (match.Groups["year"].Length == 3) year += 1900;
			int second = match.Groups["second"].Success ? int.Parse(match.Groups["second"].Value, CultureInfo.InvariantCulture) : 0;
			TimeSpan zone = ParseZone(match.Groups["zone"].Value);
			try
			{
				DateTime written = new DateTime(year, month / 3 + 1, int.Parse(match.Groups["day"].Value, CultureInfo.InvariantCulture),
					int.Parse(match.Groups["hour"].Value, CultureInfo.InvariantCulture), int.Parse(match.Groups["minute"].Value, CultureInfo.InvariantCulture),
					Math.Min(second, 59), DateTimeKind.Utc);
				return new MailDateTime(written - zone, zone);
			}
			catch (ArgumentOutOfRangeException)
			{
				throw new MimeException("Invalid date '" + text + "'.");
			}
		}

		private static TimeSpan ParseZone(string zone)
		{
			if (zone.Length > 0 && (zone[0] == '+' || zone[0] == '-'))
			{
				string digits = zone.Replace(":", "");
				TimeSpan offset = new TimeSpan(int.Parse(digits.Substring(1, 2), CultureInfo.InvariantCulture), int.Parse(digits.Substring(3, 2), CultureInfo.InvariantCulture), 0);
				return zone[0] == '-' ? -offset : offset;
			}
			switch (zone.ToUpperInvariant())
			{
				case "EDT": return TimeSpan.FromHours(-4);
				case "EST": case "CDT": return TimeSpan.FromHours(-5);
				case "CST": case "MDT": return TimeSpan.FromHours(-6);
				case "MST": case "PDT": return TimeSpan.FromHours(-7);
				case "PST": return TimeSpan.FromHours(-8);
				default: return TimeSpan.Zero;
			}
		}
	}
}

using System;
using System.Globalization;

namespace Quatezo.Net.Mail
{
	/// <summary>
	/// A reply of an SMTP server: its three-digit code, its text and the reply as received (all
	/// lines of a multi-line reply, without the last line break).
	/// </summary>
	[Serializable]
	public class SmtpResponse
	{
		private int code;
		private string description;
		private string rawResponse;

		public SmtpResponse()
		{
		}

		public SmtpResponse(int code, string text, string raw)
		{
			this.code = code;
			description = text;
			rawResponse = raw;
		}

		public int Code
		{
			get { return code; }
		}

		/// <summary>
		/// The text of the reply without the codes; the lines of a multi-line reply are joined by
		/// line feeds.
		/// </summary>
		public string Description
		{
			get { return description ?? (description = SmtpResponseHelper.GetResponseText(this)); }
		}

		public string RawResponse
		{
			get { return rawResponse; }
		}

		public override string ToString()
		{
			return rawResponse;
		}

		/// <summary>
		/// Clears the reply before the transport reads the next one into it.
		/// </summary>
		internal void Reset()
		{
			code = 0;
			description = null;
			rawResponse = null;
		}

		/// <summary>
		/// Takes the code from the first line (ending at firstLineEnd) of the text read so far; the
		/// first line is the whole reply until <see cref="SetLastLine"/> sees the last one.
		/// </summary>
		internal void SetFirstLine(string text, int firstLineEnd)
		{
			if (!int.TryParse(text.Substring(0, 3), NumberStyles.None, CultureInfo.InvariantCulture, out code))
				throw new SmtpException("Invalid SMTP response.", MailClientExceptionStatus.InvalidResponse);
			description = null;
			rawResponse = text.Substring(0, firstLineEnd);
		}

		/// <summary>
		/// Ends a multi-line reply with its last line, which starts at lastLineStart.
		/// </summary>
		internal void SetLastLine(string text, int lastLineStart)
		{
			int end = text.IndexOf("\r\n", lastLineStart, StringComparison.Ordinal);
			description = null;
			rawResponse = text.Substring(0, end < 0 ? text.Length : end);
		}

		/// <summary>
		/// A copy that the transport's next reply does not overwrite.
		/// </summary>
		internal SmtpResponse Clone()
		{
			return new SmtpResponse(code, Description, rawResponse);
		}
	}
}

/*
 * Holds one FTP control-connection reply: a three-digit code, a description and the raw text.
 * Parsing fills it in place, Reset clears it, and clones give callers a separate copy. RawResponse
 * is rebuilt lazily whenever parsing has cleared it.
 */
using System;

namespace Quatezo.Net
{
	/// <summary>
	/// Control connection response.
	/// </summary>
	[Serializable()]
	public class FtpResponse
	{
		/// <summary>
		/// Gets the raw response from the server.
		/// </summary>
		public string RawResponse
		{
			get
			{
				if (m_rawResponse == null)
				{
					// Rebuilt from the parts, e.g. code 226 with "OK" gives "226 OK\r\n".
					m_rawResponse = m_code + " " + m_description + "\r\n";
				}

				return m_rawResponse;
			}
		}

		/// <summary>
		/// Gets the description of the response.
		/// </summary>
		public string Description
		{
			get {return m_description;}
		}

		/// <summary>
		/// Gets the code of the response.
		/// </summary>
		public int Code
		{
			get {return m_code;}
		}

		/// <summary>
		/// Gets the group of the response.
		/// </summary>
		public int Group
		{
			// Integer division gives the first digit, e.g. 550 gives 5.
			get {return (m_code / 100);}
		}

		/// <summary>
		/// The first three characters become the code, and the description runs from index 4 up to
		/// dashIndex, trimmed. For "226 OK" with dashIndex 6 the description is "OK". Any parse or
		/// substring failure becomes an FtpException, and codes outside 100..599 are rejected.
		/// </summary>
		internal void AssignResponseLineInternal(string responseLine, int dashIndex)
		{
			try
			{
				m_code = int.Parse(responseLine.Substring(0, 3));
				m_description = responseLine.Substring(4, dashIndex - 4).Trim();
				m_rawResponse = null;
			}
			catch
			{
				throw new FtpException("Invalid FTP code.", FtpExceptionStatus.InvalidResponse);
			}

			if (m_code < 100 || m_code >= 600)
			{
				throw new FtpException(String.Format("Invalid FTP response ({0}).", "D"), FtpExceptionStatus.InvalidResponse);
			}
		}

		internal void AssignDescriptionInternal(string responseLine, int dashIndex)
		{
			// Skips the first dashIndex+4 characters and drops the last two of the response line.
			m_description = responseLine.Substring(dashIndex + 4, responseLine.Length - dashIndex - 6);
			m_rawResponse = responseLine;
		}

		internal void ParseStatusLine(string responseLine, int lineEnd) { AssignResponseLineInternal(responseLine, lineEnd); }

		internal void ParseMultilineResponse(string response, int lastLineStart) { AssignDescriptionInternal(response, lastLineStart); }

		internal FtpResponse Compute() { return CloneInternal(); }

		internal void Reset() { ResetInternal(); }

		internal FtpResponse CloneInternal()
		{
			// The clone is built with 200 so that it passes the constructor's range check; the
			// real code is copied afterwards, so even a reset response with code 0 can be cloned.
			FtpResponse clone = new FtpResponse(200, m_description, m_rawResponse);
			
			clone.m_code = m_code;

			return clone;
		}

		internal FtpResponse()
		{
		}

		internal void ResetInternal()
		{
			m_code = 0;
			m_description = null;
			m_rawResponse = null;
		}

		internal FtpResponse(int code, string description, string rawResponse)
		{
			if (code < 100 || code >= 600)
			{
				throw new ArgumentOutOfRangeException("code", code, "Argument is out of range of valid values.");
			}

			m_code = code;
			m_description = description;
			m_rawResponse = rawResponse;
		}

		private int m_code;
		private string m_description;
		private string m_rawResponse;
	}
}

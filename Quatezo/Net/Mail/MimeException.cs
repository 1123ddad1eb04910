using System;
using System.Runtime.Serialization;

namespace Quatezo.Net.Mail
{
	/// <summary>
	/// MIME data (a header value, an address, a date) does not parse.
	/// </summary>
	[Serializable]
	public class MimeException : MailException
	{
		public MimeException(string message)
			: base(message)
		{
		}

		protected MimeException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}

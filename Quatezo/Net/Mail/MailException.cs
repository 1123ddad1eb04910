using System;
using System.Runtime.Serialization;

namespace Quatezo.Net.Mail
{
	/// <summary>
	/// A mail message cannot be built, changed or read as asked.
	/// </summary>
	[Serializable]
	public class MailException : Exception
	{
		public MailException(string message)
			: base(message)
		{
		}

		protected MailException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}

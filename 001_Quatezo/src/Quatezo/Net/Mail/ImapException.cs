using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Quatezo.Net.Mail
{
	/// <summary>
	/// IMAP failure carrying a MailClientExceptionStatus that survives serialization under the
	/// "status" key.
	/// </summary>
	[Serializable]
	public class ImapException : Exception
	{
		private readonly MailClientExceptionStatus status;

		public MailClientExceptionStatus Status
		{
			get { return status; }
		}

		protected ImapException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			status = (MailClientExceptionStatus) info.GetValue("status", typeof (MailClientExceptionStatus));
		}

		[SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("status", status);
		}

		public ImapException(string message, MailClientExceptionStatus status)
			: base(message)
		{
			this.status = status;
		}
	}
}

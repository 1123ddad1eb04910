/*
 * Carries a MailClientExceptionStatus with an SMTP failure; SmtpClient.Run closes the connection
 * for any status other than ProtocolError, so the status chosen where the exception is thrown
 * decides whether the session stays open.
 */
using System;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Quatezo.Net.Mail
{
	/// <summary>
	/// SMTP failure carrying a MailClientExceptionStatus that survives serialization under the
	/// "status" key.
	/// </summary>
	[Serializable]
	public class SmtpException : Exception
	{
		private readonly MailClientExceptionStatus status;

		public MailClientExceptionStatus Status
		{
			get { return status; }
		}

		protected SmtpException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// Reads back the value GetObjectData stores under "status"; the two keys must match,
			// or deserialization fails because the key is missing.
			status = (MailClientExceptionStatus) info.GetValue("status", typeof (MailClientExceptionStatus));
		}

		[SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("status", status);
		}

		public SmtpException(string message, MailClientExceptionStatus status)
			: this(message, null, status)
		{
		}

		public SmtpException(string message, Exception innerException, MailClientExceptionStatus status)
			: base(message, innerException)
		{
			this.status = status;
		}

		/// <summary>
		/// The message is the socket's own text plus its error code, and the socket exception is
		/// kept as the inner exception.
		/// </summary>
		internal SmtpException(SocketException socketException, MailClientExceptionStatus status)
			: this(ProxySocketException.GetSocketExceptionMessage(socketException), socketException, status)
		{
		}
	}
}

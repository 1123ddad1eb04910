/*
 * Carries a POP3 failure together with a MailClientExceptionStatus, so callers can tell kinds of
 * error apart without parsing the message text. Every constructor except the serialization and
 * copy ones funnels into the message, inner exception and status form, and those that take no
 * status use UnknownError. The status survives serialization because GetObjectData writes it under
 * the key "status" and the protected constructor reads it back under the same key, so both keys
 * must change together.
 */
using System;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Quatezo.Net.Mail
{
    [Serializable]
    public class Pop3Exception : Exception
    {
        private readonly MailClientExceptionStatus status;

        public MailClientExceptionStatus Status
        {
            get { return status; }
        }

        protected Pop3Exception(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            if (info == null) throw new ArgumentNullException("info");
            status = (MailClientExceptionStatus) info.GetValue("status", typeof (MailClientExceptionStatus));
        }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null) throw new ArgumentNullException("info");
            base.GetObjectData(info, context);
            info.AddValue("status", status);
        }

        public Pop3Exception()
            : this("Unclassifiable POP3 error.", null, MailClientExceptionStatus.UnknownError)
        {
        }

        public Pop3Exception(string message)
            : this(message, null, MailClientExceptionStatus.UnknownError)
        {
        }

        public Pop3Exception(string message, MailClientExceptionStatus status)
            : this(message, null, status)
        {
        }

        /// <summary>
        /// Wraps another Pop3Exception as the inner exception and copies its message and status, so
        /// the new exception reports the same text and classification while the original stays
        /// reachable as InnerException.
        /// </summary>
        internal Pop3Exception(Pop3Exception exception)
            : base(exception.Message, exception)
        {
            status = exception.Status;
        }

        public Pop3Exception(string message, Exception innerException)
            : this(message, innerException, MailClientExceptionStatus.UnknownError)
        {
        }

        public Pop3Exception(string message, Exception innerException, MailClientExceptionStatus status)
            : base(message, innerException)
        {
            this.status = status;
        }

        /// <summary>
        /// Builds the message text from the socket error through
        /// ProxySocketException.GetSocketExceptionMessage and keeps the SocketException itself as
        /// the inner exception.
        /// </summary>
        internal Pop3Exception(SocketException socketException, MailClientExceptionStatus status)
            : this(ProxySocketException.GetSocketExceptionMessage(socketException), socketException, status)
        {
        }
    }
}

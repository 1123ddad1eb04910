/*
 * Describes one message in a POP3 listing: its sequence number, size and unique ID, plus header
 * fields that are all read from a wrapped MimeMessage envelope. Both constructors always set a
 * non-null envelope, so header properties such as Subject or From can be read even when no headers
 * were fetched; they then come from an empty MimeMessage. ClearUnrequestedParts blanks out the
 * identifiers the caller did not ask for, and the resulting 0 and null are the values
 * Pop3MessageCollection treats as absent when indexing.
 */
using System;

namespace Quatezo.Net.Mail
{
    [Serializable]
    public sealed class Pop3Message
    {
        /// <summary>
        /// Not readonly because ClearUnrequestedParts may reset it, as it may size and uniqueId.
        /// </summary>
        private int sequenceNumber;
        private long size;
        private string uniqueId;
        private readonly MimeMessage envelope;
        /// <summary>
        /// True only when the second constructor received a non-null envelope.
        /// </summary>
        private readonly bool headersParsed;
        private readonly Exception headersParsingError;

        public int SequenceNumber
        {
            get
            {
                return sequenceNumber;
            }
        }

        public long Size
        {
            get
            {
                return size;
            }
        }

        public string UniqueId
        {
            get
            {
                return uniqueId;
            }
        }

        public bool HeadersParsed
        {
            get
            {
                return headersParsed;
            }
        }

        public Exception HeadersParsingError
        {
            get
            {
                return headersParsingError;
            }
        }

        /// <summary>
        /// Each flag missing from parts resets its field: for parts = UniqueId | Size the unique ID
        /// and size are kept and the sequence number becomes 0, which takes the message out of the
        /// sequence-number lookup of any collection it is later added to.
        /// </summary>
        internal void ClearUnrequestedParts(Pop3EnvelopeParts parts)
        {
            if ((parts & Pop3EnvelopeParts.UniqueId) != Pop3EnvelopeParts.UniqueId)
            {
                uniqueId = null;
            }
            if ((parts & Pop3EnvelopeParts.SequenceNumber) != Pop3EnvelopeParts.SequenceNumber)
            {
                sequenceNumber = 0;
            }
            if ((parts & Pop3EnvelopeParts.Size) != Pop3EnvelopeParts.Size)
            {
                size = 0L;
            }
        }

        /// <summary>
        /// Used when no headers are available: HeadersParsed stays false and the envelope is an
        /// empty MimeMessage.
        /// </summary>
        internal Pop3Message(int sequenceNumber, string uniqueId, long size)
        {
            this.sequenceNumber = sequenceNumber;
            this.size = size;
            this.uniqueId = uniqueId;
            envelope = new MimeMessage();
        }

        internal Pop3Message(int sequenceNumber, string uniqueId, long size, MimeMessage envelope, Exception headersParsingError)
        {
            this.sequenceNumber = sequenceNumber;
            this.size = size;
            this.uniqueId = uniqueId;
            // A null envelope means no headers were parsed; an empty MimeMessage is used instead
            // so the header getters never dereference null.
            if (envelope != null)
            {
                this.envelope = envelope;
                headersParsed = true;
            }
            else
            {
                this.envelope = new MimeMessage();
            }
            // Stored whether or not an envelope was given, so a caller may see both HeadersParsed
            // true and a non-null error.
            this.headersParsingError = headersParsingError;
        }

        public MailDateTime Date
        {
            get
            {
                return envelope.Date;
            }
        }

        public MailAddressCollection Bcc
        {
            get
            {
                return envelope.Bcc;
            }
        }

        public MailAddressCollection CC
        {
            get
            {
                return envelope.CC;
            }
        }

        public MailAddressCollection From
        {
            get
            {
                return envelope.From;
            }
        }

        public MailAddress Sender
        {
            get
            {
                return envelope.Sender;
            }
        }

        public MailAddressCollection ReplyTo
        {
            get
            {
                return envelope.ReplyTo;
            }
        }

        public MailAddressCollection To
        {
            get
            {
                return envelope.To;
            }
        }

        public MessageIdentifier MessageId
        {
            get
            {
                return envelope.MessageId;
            }
        }

        public MessageIdentifierCollection InReplyTo
        {
            get
            {
                return envelope.InReplyTo;
            }
        }

        public string Subject
        {
            get
            {
                return envelope.Subject;
            }
        }

        public MailHeaderCollection Headers
        {
            get
            {
                return envelope.Headers;
            }
        }
    }
}

using System;
using System.IO;

namespace Quatezo.Net.Mail
{
	/// <summary>
	/// A message read (or built) as a MIME entity, with its header fields by meaning. Address and
	/// In-Reply-To lists are never null: a missing field is added empty (and not written).
	/// </summary>
	[Serializable]
	internal class MimeMessage : MimeEntity
	{
		private MimeLoadOptions options;

		public MimeLoadOptions LoadOptions
		{
			get { return options; }
			set { options = value; }
		}

		/// <summary>
		/// Reads the message from the stream.
		/// </summary>
		public void Load(Stream stream)
		{
			Load(stream, options != MimeLoadOptions.DoNotSplitParts);
		}

		/// <summary>
		/// The text of the first text/plain part, else of the first text part, else null.
		/// </summary>
		public string BodyText
		{
			get
			{
				MimeEntity text = FindText(this, "text/plain") ?? FindText(this, "text/");
				return text == null ? null : text.GetText();
			}
		}

		private static MimeEntity FindText(MimeEntity entity, string mediaType)
		{
			if (entity.Parts == null) return entity.ContentType.MediaType.StartsWith(mediaType, StringComparison.Ordinal) ? entity : null;
			foreach (MimeEntity part in entity.Parts)
			{
				MimeEntity text = FindText(part, mediaType);
				if (text != null) return text;
			}
			return null;
		}

		/// <summary>
		/// The decoded subject, or an empty string.
		/// </summary>
		public string Subject
		{
			get
			{
				MailHeader header = Headers["Subject"];
				return header == null ? "" : header.ToString();
			}
			set { Headers.Set("Subject", value); }
		}

		public MailDateTime Date
		{
			get { return Value("Date") as MailDateTime; }
		}

		public MailAddressCollection From
		{
			get { return Addresses("From"); }
		}

		public MailAddress Sender
		{
			get { return Value("Sender") as MailAddress; }
		}

		public MailAddressCollection ReplyTo
		{
			get { return Addresses("Reply-To"); }
		}

		public MailAddressCollection To
		{
			get { return Addresses("To"); }
		}

		public MailAddressCollection CC
		{
			get { return Addresses("Cc"); }
		}

		public MailAddressCollection Bcc
		{
			get { return Addresses("Bcc"); }
		}

		public MessageIdentifier MessageId
		{
			get { return Value("Message-ID") as MessageIdentifier; }
		}

		public MessageIdentifierCollection InReplyTo
		{
			get
			{
				MessageIdentifierCollection ids = Value("In-Reply-To") as MessageIdentifierCollection;
				if (ids == null) Headers.Set("In-Reply-To", ids = new MessageIdentifierCollection());
				return ids;
			}
		}

		private object Value(string name)
		{
			MailHeader header = Headers[name];
			return header == null ? null : header.Value;
		}

		private MailAddressCollection Addresses(string name)
		{
			object value = Value(name);
			MailAddressCollection addresses = value as MailAddressCollection;
			if (addresses != null) return addresses;
			addresses = new MailAddressCollection();
			if (value is MailAddress) addresses.Add((MailAddress) value);
			Headers.Set(name, addresses);
			return addresses;
		}
	}
}

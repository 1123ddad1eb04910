using System;
using System.IO;

namespace Quatezo.Net.Mail
{
	/// <summary>
	/// A message read (or built) as a MIME entity, with its header fields by meaning. Address and
	/// In-Reply-To lists are never null: a missing field is added empty (and not written).
	/// </summary>
	[Serializable]
	internal class Quatezo_WL : MimeEntity
	{
		private Quatezo_DN options;

		public Quatezo_DN Quatezo_QZB
		{
			get { return options; }
			set { options = value; }
		}

		/// <summary>
		/// Reads the message from the stream.
		/// </summary>
		public void Quatezo_W4C(Stream stream)
		{
			Load(stream, options != Quatezo_DN.D);
		}

		public MailHeaderCollection Quatezo_PJF
		{
			get { return Headers; }
		}

		/// <summary>
		/// The text of the first text/plain part, else of the first text part, else null.
		/// </summary>
		public string Quatezo_QLF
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
		public string Quatezo_P4D
		{
			get
			{
				MailHeader header = Headers["Subject"];
				return header == null ? "" : header.ToString();
			}
			set { Headers.Set("Subject", value); }
		}

		public MailDateTime Quatezo_MEF
		{
			get { return Value("Date") as MailDateTime; }
		}

		public MailAddressCollection Quatezo_ALF
		{
			get { return Addresses("From"); }
		}

		public MailAddress Quatezo_BLF
		{
			get { return Value("Sender") as MailAddress; }
		}

		public MailAddressCollection Quatezo_CLF
		{
			get { return Addresses("Reply-To"); }
		}

		public MailAddressCollection Quatezo_DLF
		{
			get { return Addresses("To"); }
		}

		public MailAddressCollection Quatezo_ELF
		{
			get { return Addresses("Cc"); }
		}

		public MailAddressCollection Quatezo_FLF
		{
			get { return Addresses("Bcc"); }
		}

		public MessageIdentifier Quatezo_LEF
		{
			get { return Value("Message-ID") as MessageIdentifier; }
		}

		public MessageIdentifierCollection Quatezo_GLF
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

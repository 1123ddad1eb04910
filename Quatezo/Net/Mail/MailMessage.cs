using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Quatezo.Mail;
using Quatezo.Security.Certificates;
using Quatezo.Security.Cryptography.Pkcs;

namespace Quatezo.Net.Mail
{
	/// <summary>
	/// An e-mail message: header fields, a text and an HTML body, alternate views and attachments,
	/// written as MIME (RFC 5322, 2045-2047) and read back from it.
	/// </summary>
	/// <remarks>
	/// Save writes multipart/alternative for several bodies and multipart/mixed with attachments,
	/// text in quoted-printable, other content in base64, non-ASCII header text in encoded words,
	/// folded header lines; it adds Date, Message-ID and MIME-Version when they are missing and
	/// leaves Bcc out. A message read by Load is written back as it was read until its bodies,
	/// views or attachments change.
	/// </remarks>
	[Serializable]
	public class MailMessage
	{
		private MimeMessage message = new MimeMessage();
		private MimeEntity textPart;
		private MimeEntity htmlPart;
		private string bodyText;
		private string bodyHtml;
		private bool bodyTextSet;
		private bool bodyHtmlSet;
		private readonly List<AlternateView> alternateViews = new List<AlternateView>();
		private readonly List<Attachment> attachments = new List<Attachment>();
		/// <summary>
		/// The views and attachments the message part tree holds; null when the tree must be built.
		/// </summary>
		private AttachmentBase[] builtItems;

		public MailHeaderCollection Headers
		{
			get { return message.Headers; }
		}

		public string Subject
		{
			get { return message.Subject; }
			set { message.Subject = value; }
		}

		/// <summary>
		/// The author(s). An address list can be assigned as text: "Joe &lt;joe@example.com&gt;".
		/// </summary>
		public MailAddressCollection From
		{
			get { return message.From; }
			set { Headers.Set("From", value); }
		}

		public MailAddress Sender
		{
			get { return message.Sender; }
		}

		public MailAddressCollection ReplyTo
		{
			get { return message.ReplyTo; }
			set { Headers.Set("Reply-To", value); }
		}

		public MailAddressCollection To
		{
			get { return message.To; }
			set { Headers.Set("To", value); }
		}

		public MailAddressCollection CC
		{
			get { return message.CC; }
			set { Headers.Set("Cc", value); }
		}

		/// <summary>
		/// Blind copies: recipients that Save does not write.
		/// </summary>
		public MailAddressCollection Bcc
		{
			get { return message.Bcc; }
			set { Headers.Set("Bcc", value); }
		}

		public MailDateTime Date
		{
			get { return message.Date; }
			set { Headers.Set("Date", value); }
		}

		public MessageIdentifier MessageId
		{
			get { return message.MessageId; }
		}

		/// <summary>
		/// The text/plain body, or null when there is none.
		/// </summary>
		public string BodyText
		{
			get { return bodyTextSet ? bodyText : textPart == null ? null : textPart.GetText(); }
			set
			{
				bodyText = value;
				bodyTextSet = true;
				builtItems = null;
			}
		}

		/// <summary>
		/// The text/html body, or null when there is none.
		/// </summary>
		public string BodyHtml
		{
			get { return bodyHtmlSet ? bodyHtml : htmlPart == null ? null : htmlPart.GetText(); }
			set
			{
				bodyHtml = value;
				bodyHtmlSet = true;
				builtItems = null;
			}
		}

		/// <summary>
		/// Bodies in other forms, sent as alternatives after the text and HTML bodies. (A message
		/// read back lists its first text/plain and text/html alternatives as BodyText and BodyHtml.)
		/// </summary>
		public IList<AlternateView> AlternateViews
		{
			get { return alternateViews; }
		}

		public IList<Attachment> Attachments
		{
			get { return attachments; }
		}

		public void Save(string fileName)
		{
			using (FileStream file = File.Create(fileName))
				Save(file);
		}

		public void Save(Stream stream)
		{
			if (stream == null) throw new ArgumentNullException("stream");
			if (Date == null) Date = new MailDateTime(DateTime.Now);
			if (MessageId == null) Headers.Set("Message-ID", new MessageIdentifier(Guid.NewGuid().ToString("N") + "@" + Environment.MachineName.ToLowerInvariant()));
			if (Headers["MIME-Version"] == null) Headers.Add("MIME-Version", "1.0");
			EnsureBuilt();
			message.WriteTo(stream, true);
		}

		public void Load(string fileName)
		{
			using (FileStream file = File.OpenRead(fileName))
				Load(file);
		}

		/// <summary>
		/// Reads a message in place of this one.
		/// </summary>
		public void Load(Stream stream)
		{
			if (stream == null) throw new ArgumentNullException("stream");
			MimeMessage read = new MimeMessage();
			read.Load(stream);
			message = read;
			Sort();
		}

		/// <summary>
		/// Finds the bodies, views and attachments of the message as it now stands.
		/// </summary>
		private void Sort()
		{
			textPart = htmlPart = null;
			bodyText = bodyHtml = null;
			bodyTextSet = bodyHtmlSet = false;
			alternateViews.Clear();
			attachments.Clear();
			Sort(message, true, false);
			builtItems = Items();
		}

		/// <summary>
		/// Finds the bodies, views and attachments in a part tree: the first part of a mixed or
		/// related multipart and every part of an alternative one are bodies, the others attachments;
		/// of signed content only the content counts.
		/// </summary>
		private void Sort(MimeEntity entity, bool body, bool alternative)
		{
			if (entity.Parts != null)
			{
				string subtype = entity.ContentType.MediaType;
				for (int i = 0; i < entity.Parts.Count; i++)
				{
					if (subtype == "multipart/alternative") Sort(entity.Parts[i], body, true);
					else if (i == 0) Sort(entity.Parts[i], body, alternative);
					else if (subtype != "multipart/signed") Sort(entity.Parts[i], false, false);
				}
				return;
			}
			string mediaType = entity.ContentType.MediaType;
			if (body && !entity.IsAttachment)
			{
				if (mediaType == "text/plain" && textPart == null)
				{
					textPart = entity;
					return;
				}
				if (mediaType == "text/html" && htmlPart == null)
				{
					htmlPart = entity;
					return;
				}
				if (alternative || mediaType.StartsWith("text/", StringComparison.Ordinal))
				{
					alternateViews.Add(new AlternateView(entity));
					return;
				}
			}
			attachments.Add(new Attachment(entity));
		}

		private AttachmentBase[] Items()
		{
			List<AttachmentBase> items = new List<AttachmentBase>(alternateViews);
			items.AddRange(attachments);
			return items.ToArray();
		}

		private bool IsBuilt()
		{
			AttachmentBase[] items = Items();
			if (builtItems == null || builtItems.Length != items.Length) return false;
			for (int i = 0; i < items.Length; i++)
				if (items[i] != builtItems[i] || items[i].ContentChanged) return false;
			return true;
		}

		/// <summary>
		/// Builds the part tree: the bodies and views, as multipart/alternative when there are
		/// several, in multipart/mixed with the attachments.
		/// </summary>
		private void Build()
		{
			if (bodyTextSet) textPart = bodyText == null ? null : MimeEntity.CreateText(bodyText, "plain");
			if (bodyHtmlSet) htmlPart = bodyHtml == null ? null : MimeEntity.CreateText(bodyHtml, "html");
			bodyTextSet = bodyHtmlSet = false;
			List<MimeEntity> bodies = new List<MimeEntity>();
			if (textPart != null) bodies.Add(textPart);
			if (htmlPart != null) bodies.Add(htmlPart);
			foreach (AlternateView view in alternateViews)
				bodies.Add(view.MimePart);
			MimeEntity content = bodies.Count == 0 ? MimeEntity.CreateText("", "plain") : bodies.Count == 1 ? bodies[0] : MimeEntity.CreateMultipart("alternative", bodies);
			if (attachments.Count > 0)
			{
				List<MimeEntity> parts = new List<MimeEntity>();
				parts.Add(content);
				foreach (Attachment attachment in attachments)
					parts.Add(attachment.MimePart);
				content = MimeEntity.CreateMultipart("mixed", parts);
			}
			message.SetBody(content);
			builtItems = Items();
			foreach (AttachmentBase item in builtItems)
				item.ContentChanged = false;
		}

		/// <summary>
		/// Builds the part tree when the bodies, views or attachments changed; signed content
		/// cannot be built anew.
		/// </summary>
		private void EnsureBuilt()
		{
			if (IsBuilt()) return;
			if (IsSigned()) throw new MailException(MailStrings.SignedContentModified);
			Build();
		}

		/// <summary>
		/// "signed" for a multipart/signed body, the smime-type of an application/pkcs7-mime one
		/// ("enveloped-data", "signed-data"), else null.
		/// </summary>
		private string SmimeType()
		{
			ContentType type = message.ContentType;
			if (type.MediaType == "multipart/signed") return "signed";
			if (type.MediaType != "application/pkcs7-mime" && type.MediaType != "application/x-pkcs7-mime") return null;
			string smimeType = type.GetParameter("smime-type");
			return smimeType == null ? null : smimeType.ToLowerInvariant();
		}

		private bool IsSigned()
		{
			string smimeType = SmimeType();
			return smimeType == "signed" || smimeType == "signed-data";
		}

		private static byte[] Bytes(MimeEntity entity)
		{
			MemoryStream output = new MemoryStream();
			entity.WriteTo(output, false);
			return output.ToArray();
		}

		private static MimeEntity Parse(byte[] data)
		{
			MimeEntity entity = new MimeEntity();
			entity.Load(new MemoryStream(data, false), true);
			return entity;
		}

		/// <summary>
		/// The body as an entity of its own: the Content-* fields and the content, as S/MIME signs
		/// or encrypts it.
		/// </summary>
		private byte[] BodyBytes()
		{
			EnsureBuilt();
			MimeEntity body = new MimeEntity();
			body.SetBody(message);
			return Bytes(body);
		}

		private void SetBody(MimeEntity body)
		{
			message.SetBody(body);
			Sort();
		}

		/// <summary>
		/// Signs the body with the certificates' private keys (from the certificate stores) and
		/// puts it with the signature in a multipart/signed body (RFC 8551 3.5.3); the other
		/// fields stay.
		/// </summary>
		internal void Sign(HashAlgorithmType algorithm, CertificateWrapper[] certificates)
		{
			if (certificates.Length == 0) throw new ArgumentException(MailStrings.SignersRequired);
			if (IsSigned()) throw new MailException(MailStrings.MessageAlreadySigned);
			byte[] content = BodyBytes();
			SignedData signedData = new SignedData(new ContentInfo(content), true);
			foreach (CertificateWrapper certificate in certificates)
				signedData.SignerInfos.Add(new SignerInfo(certificate, algorithm));
			signedData.Sign();
			MimeEntity signature = new MimeEntity();
			signature.SetContent(signedData.Encode(), "smime.p7s", "application/pkcs7-signature");
			MimeEntity signed = MimeEntity.CreateMultipart("signed", new MimeEntity[] { Parse(content), signature });
			signed.ContentType.SetParameter("protocol", "application/pkcs7-signature");
			signed.ContentType.SetParameter("micalg", algorithm == HashAlgorithmType.MD5 ? "md5" : "sha-" + algorithm.ToString().Substring(3));
			// Read back as received, so the signed content is kept byte for byte and cannot change.
			SetBody(Parse(Bytes(signed)));
		}

		/// <summary>
		/// Checks the signature of a multipart/signed body, or of an application/pkcs7-mime
		/// signed-data one, and the signers' certificates.
		/// </summary>
		internal MailSignatureValidationResult Validate()
		{
			SignedData signedData;
			string smimeType = SmimeType();
			if (smimeType == "signed" && message.Parts != null && message.Parts.Count == 2)
			{
				signedData = new SignedData(new ContentInfo(Bytes(message.Parts[0])), true);
				signedData.Decode(message.Parts[1].GetContent());
			}
			else if (smimeType == "signed-data")
			{
				signedData = new SignedData();
				signedData.Decode(message.GetContent());
			}
			else
			{
				throw new MailException(MailStrings.CannotValidateUnsignedMessage);
			}
			SignatureValidationResult result = signedData.Validate();
			List<X509Certificate2> signers = new List<X509Certificate2>();
			foreach (SignerInfo signer in signedData.SignerInfos)
				if (signer.Certificate != null) signers.Add(signer.Certificate.Certificate);
			return new MailSignatureValidationResult(result, signers.ToArray());
		}

		/// <summary>
		/// Encrypts the body for the certificates into an application/pkcs7-mime enveloped-data
		/// body (RFC 8551 3.3); the other fields stay.
		/// </summary>
		internal void Encrypt(MessageEncryptionAlgorithm algorithm, CertificateWrapper[] certificates)
		{
			string oid;
			int keyLength = 0;
			switch (algorithm)
			{
				case MessageEncryptionAlgorithm.TripleDES: oid = "1.2.840.113549.3.7"; break;
				case MessageEncryptionAlgorithm.DES: oid = "1.3.14.3.2.7"; break;
				case MessageEncryptionAlgorithm.RC2_40: oid = "1.2.840.113549.3.2"; keyLength = 40; break;
				case MessageEncryptionAlgorithm.RC2_64: oid = "1.2.840.113549.3.2"; keyLength = 64; break;
				case MessageEncryptionAlgorithm.RC2_128: oid = "1.2.840.113549.3.2"; keyLength = 128; break;
				case MessageEncryptionAlgorithm.AES128: oid = "2.16.840.1.101.3.4.1.2"; break;
				case MessageEncryptionAlgorithm.AES192: oid = "2.16.840.1.101.3.4.1.22"; break;
				case MessageEncryptionAlgorithm.AES256: oid = "2.16.840.1.101.3.4.1.42"; break;
				default: throw new ArgumentException(MailStrings.InvalidEncryptionAlgorithm);
			}
			if (certificates.Length == 0) throw new ArgumentException(MailStrings.RecipientsRequired);
			if (SmimeType() == "enveloped-data") throw new MailException(MailStrings.MessageAlreadyEncrypted);
			EnvelopedData envelope = new EnvelopedData(new ContentInfo(BodyBytes()), new PkcsObjectIdentifier(oid), keyLength);
			foreach (CertificateWrapper certificate in certificates)
				envelope.RecipientInfos.Add(new KeyTransRecipientInfo(certificate));
			envelope.Encrypt();
			MimeEntity body = new MimeEntity();
			body.SetContent(envelope.Encode(), "smime.p7m", "application/pkcs7-mime; smime-type=enveloped-data");
			SetBody(body);
		}

		/// <summary>
		/// Decrypts an application/pkcs7-mime enveloped-data body with the private key of a
		/// recipient's certificate (from the certificate stores) and puts what it held in its place.
		/// </summary>
		internal void Decrypt()
		{
			if (SmimeType() != "enveloped-data") throw new MailException(MailStrings.MessageNotEncrypted);
			EnvelopedData envelope = new EnvelopedData();
			envelope.Decode(message.GetContent());
			envelope.Decrypt();
			SetBody(Parse(envelope.ContentInfo.Content));
		}
	}
}

using System;
using System.IO;

namespace Quatezo.Net.Mail
{
	/// <summary>
	/// Holds one message as returned by an IMAP FETCH; response items are fed in one at a time, so
	/// any field not fetched keeps its default.
	/// </summary>
	[Serializable]
	public sealed class ImapMessage
	{
		private int 							sequenceNumber;
		private string 							uniqueId;
		private ImapMessageFlags 				flags;
		private string[] 						keywords;
		private Quatezo_WL 							messageData;
		private EnvelopeParts 					validFields;
		private long 							size;
		private MailDateTime 					receivedDate;
		private Exception 						headersParsingError;
		private Exception 						bodyParsingError;
		private byte[] 							rawHeaders;
		private byte[] 							rawMessage;
		private string 							bodyText;
		private string 							bodyHtml;
		private bool 							hasAttachment;
		private bool 							hasResources;
		private bool 							isSignedOrEncrypted;
		private readonly System.Collections.ArrayList 	parts = new System.Collections.ArrayList();

		public EnvelopeParts ValidFields
		{
			get
			{
				return validFields;
			}
		}

		public Exception HeadersParsingError
		{
			get
			{
				return headersParsingError;
			}
		}

		public Exception BodyParsingError
		{
			get
			{
				return bodyParsingError;
			}
		}

		public byte[] GetRawHeaders()
		{
			if (rawHeaders == null) return null;
			return (byte[])rawHeaders.Clone();
		}

		/// <summary>
		/// Drops the sequence number or unique id when they were not asked for, and clears the
		/// Bodies bit when no body text arrived, so ValidFields reflects only what was filled.
		/// </summary>
		internal void Quatezo_KJF(EnvelopeParts fields)
		{
			if ((fields & EnvelopeParts.UniqueId) != EnvelopeParts.UniqueId) uniqueId = null;
			if ((fields & EnvelopeParts.SequenceNumber) != EnvelopeParts.SequenceNumber) sequenceNumber = 0;
			if (bodyText == null && bodyHtml == null) validFields &= ~EnvelopeParts.Bodies;
		}

		internal byte[] Quatezo_ZFF
		{
			get
			{
				return rawHeaders;
			}
		}

		internal byte[] Quatezo_AGF
		{
			get
			{
				return rawMessage;
			}
		}

		internal ImapMessage(int number, EnvelopeParts fields)
		{
			sequenceNumber = number;
			flags = ImapMessageFlags.None;
			messageData = new Quatezo_WL();
			validFields = fields;
		}

		/// <summary>
		/// Routes one FETCH item by its name; names not listed are ignored. The value is cast
		/// several ways up front because each item arrives in a different shape.
		/// </summary>
		internal void Quatezo_KAF(string name, object value, bool parseHeaders)
		{
			ImapList _Collection = value as ImapList;
			byte[] _Array = value as byte[];
	
			switch (name)
			{
				case "BODY.PLAIN":
				case "BODY.HTML":
				{
					Stream _Stream = value as Stream;
					ParseBody(name, _Stream);
					break;
				}
				case "BODY[]":
				case "BODY.PEEK[]":
				case "RFC822":
				{
					// The raw message is always kept, and headers are parsed from it when asked.
					if (_Array != null)
					{
						rawMessage = _Array;
						if (parseHeaders) ParseHeaders(_Array);
					}
					break;
				}
				case "RFC822.HEADER":
				case "BODY.PEEK[HEADER]":
				case "BODY[HEADER]":
				{
					if (_Array != null)
					{
						rawHeaders = _Array;
						if (parseHeaders) ParseHeaders(_Array);
					}
					break;
				}
				case "RFC822.SIZE":
				{
					size = ImapUtils.Quatezo_ILF(ImapList.Quatezo_MDD(value, System.Text.Encoding.ASCII), 0);
					break;
				}
				case "ENVELOPE":
				{
					if (_Collection != null) ParseEnvelope(_Collection);
					break;
				}
				case "FLAGS":
				{
					if (_Collection != null)
					{
						flags = ImapUtils.Quatezo_IAF(_Collection);
						keywords = ImapUtils.Quatezo_JLF(_Collection);
						// The Keywords flag tracks whether any keyword was returned, so it is set
						// or cleared on every FLAGS item.
						if (keywords != null) flags |= ImapMessageFlags.Keywords;
						else flags &= ~ImapMessageFlags.Keywords;
					}
					break;
				}
				case "UID":
				{
					uniqueId = value as string;
					break;
				}
				case "INTERNALDATE":
				{
					string _Value = ImapList.Quatezo_MDD(value, System.Text.Encoding.ASCII);
					// INTERNALDATE is parsed through a Date header so it uses the same date format
					// rules; a value that does not parse leaves receivedDate null.
					if (_Value != null) receivedDate = new MailHeader("Date", _Value).Value as MailDateTime;
					break;
				}
				case "BODY":
				{
					if (_Collection != null) ParseBodyStructure(_Collection, "", ImapMessagePartKind.None);
					break;
				}
			}
		}

		/// <summary>
		/// The stream is always closed, even on failure. A MIME error clears the Bodies bit and
		/// records the error instead of throwing.
		/// </summary>
		private void ParseBody(string name, Stream stream)
		{
			string _Body;
			try
			{
				Quatezo_WL _Data = new Quatezo_WL();
				_Data.Quatezo_QZB = Quatezo_DN.D;
				_Data.Quatezo_W4C(stream);
				_Body = _Data.Quatezo_QLF;
			}
			catch (MimeException ex)
			{
				validFields &= ~EnvelopeParts.Bodies;
				bodyParsingError = ex;
				return;
			}
			finally
			{
				stream.Close();
			}
			switch (name)
			{
				case "BODY.PLAIN":
				{
					bodyText = _Body;
					break;
				}
				case "BODY.HTML":
				{
					bodyHtml = _Body;
					break;
				}
			}
		}

		private void ParseHeaders(byte[] headers)
		{
			try
			{
				MemoryStream _Stream = new MemoryStream(headers, false);
				Quatezo_WL _Data = new Quatezo_WL();
				_Data.Quatezo_QZB = Quatezo_DN.D;
				_Data.Quatezo_W4C(_Stream);
				messageData = _Data;
			}
			catch (MimeException ex)
			{
				// On failure only the simple parts stay valid, and an empty message with a
				// placeholder subject replaces the data so the address and header properties still
				// return values.
				validFields &= EnvelopeParts.SimpleParts;
				headersParsingError = ex;

				messageData = new Quatezo_WL();
				messageData.Quatezo_P4D = "Unparsable headers.";
			}
		}

		/// <summary>
		/// Envelope fields are read by position: 0 date, 1 subject, 2 to 7 address lists, 8
		/// In-Reply-To, 9 Message-ID. Fewer than ten fields counts as a parse error.
		/// </summary>
		private void ParseEnvelope(ImapList envelope)
		{
			try
			{
				if (envelope.Quatezo_MAD < 10) throw new ImapException("Unable to parse server response.", MailClientExceptionStatus.ParsingError);

				Quatezo_WL _Message = new Quatezo_WL();

				string _Date = envelope.Quatezo_ODF(0);
				if (_Date != null) _Message.Quatezo_PJF.Add("Date", _Date);

				string _Subject = envelope.Quatezo_ODF(1, true);
				if (_Subject != null) _Message.Quatezo_PJF.Add("Subject", _Subject);

				_Message.Quatezo_PJF.Add(new MailHeader("From", ParseAddresses(envelope.Quatezo_HAF(2))));
				MailAddressCollection _Del = ParseAddresses(envelope.Quatezo_HAF(3));
				// Only the first Sender address is kept; Sender falls back to the first From
				// address when this is absent.
				if (_Del.Count > 0) _Message.Quatezo_PJF.Add(new MailHeader("Sender", _Del[0]));
				_Message.Quatezo_PJF.Add(new MailHeader("Reply-To", ParseAddresses(envelope.Quatezo_HAF(4))));
				_Message.Quatezo_PJF.Add(new MailHeader("To", ParseAddresses(envelope.Quatezo_HAF(5))));
				_Message.Quatezo_PJF.Add(new MailHeader("Cc", ParseAddresses(envelope.Quatezo_HAF(6))));
				_Message.Quatezo_PJF.Add(new MailHeader("Bcc", ParseAddresses(envelope.Quatezo_HAF(7))));

				string _InReplyTo = envelope.Quatezo_ODF(8);
				if (_InReplyTo != null) _Message.Quatezo_PJF.Add("In-Reply-To", _InReplyTo);

				string _ID = envelope.Quatezo_ODF(9);
				if (_ID != null) _Message.Quatezo_PJF.Add("Message-ID", _ID);

				messageData = _Message;
			}
			catch (ImapException ex)
			{
				// Unlike a header failure, an envelope failure clears the simple parts rather than
				// keeping only them.
				validFields &= ~EnvelopeParts.SimpleParts;
				headersParsingError = ex;

				messageData = new Quatezo_WL();
				messageData.Quatezo_P4D = "Unparsable envelope.";
			}
			catch (MimeException ex)
			{
				validFields &= ~EnvelopeParts.SimpleParts;
				headersParsingError = ex;

				messageData = new Quatezo_WL();
				messageData.Quatezo_P4D = "Unparsable envelope.";
			}
		}

		/// <summary>
		/// Walks a BODYSTRUCTURE tree. Section is the dotted path with a trailing dot, so "1.2."
		/// becomes section "1.2" at a leaf; the top leaf of a single-part message is "TEXT".
		/// </summary>
		private void ParseBodyStructure(ImapList structure, string section, ImapMessagePartKind kind)
		{
			if (structure.Quatezo_MAD < 2) return;

			string _Main = structure.Quatezo_ODF(0);
			// A null first field means a multipart: leading nested lists are the child parts, and
			// the first plain string after them is the subtype.
			if (_Main == null)
			{
				string _Sub = null;
				int _Length = 0;
				for (int i = 0; i < structure.Quatezo_MAD; i++)
				{
					if (structure.Quatezo_HAF(i) is ImapList)
					{
						_Length = i + 1;
					}
					else
					{
						_Sub = structure.Quatezo_ODF(i);
						break;
					}
				}
 
				if (_Sub != null)
				{
					if (string.Compare(_Sub, "signed", true, System.Globalization.CultureInfo.InvariantCulture) == 0)
					{
						isSignedOrEncrypted = true;
	
						ImapList _SubCollection = structure.Quatezo_HAF(0) as ImapList;
						// For signed content only the first child, the signed body, is walked; the
						// signature part is not listed.
						if (_SubCollection != null) ParseBodyStructure(_SubCollection, section + "1.", kind);
					}
					else if (string.Compare(_Sub, "alternative", true, System.Globalization.CultureInfo.InvariantCulture) == 0)
					{
						// Every alternative keeps the parent kind, so each text version of the
						// body is listed the same way.
						for(int i = 0; i < _Length; i++)
						{
							ImapList _SubCollection = structure.Quatezo_HAF(i) as ImapList;
							if (_SubCollection != null) ParseBodyStructure(_SubCollection, section + (i + 1) + ".", kind);
						}
					}
					else
					{
						// The first child of a mixed or related container keeps the parent kind;
						// the rest become linked resources for "related" and attachments for
						// anything else.
						ImapList _SubCollection = structure.Quatezo_HAF(0) as ImapList;
						if (_SubCollection != null) ParseBodyStructure(_SubCollection, section + "1.", kind);
	
						if (string.Compare(_Sub, "related", true, System.Globalization.CultureInfo.InvariantCulture) == 0)
						{
							kind = ImapMessagePartKind.LinkedResource;
						}
						else
						{
							kind = ImapMessagePartKind.Attachment;
						}
	
						for(int i = 1; i < _Length; i++)
						{
							_SubCollection = structure.Quatezo_HAF(i) as ImapList;
							if (_SubCollection != null) ParseBodyStructure(_SubCollection, section + (i + 1) + ".", kind);
						}
					}
				}
			}
			else
			{
				// A leaf needs at least type, subtype, parameters, id, description and encoding to
				// be read.
				if (structure.Quatezo_MAD < 6) return;

				string _Sub = structure.Quatezo_ODF(1);
				if (string.Compare(_Main, "application", true, System.Globalization.CultureInfo.InvariantCulture) == 0 && _Sub != null)
				{
					// Encrypted or signed leaves are flagged and not listed as parts.
					if (string.Compare(_Sub, "pkcs7-mime", true, System.Globalization.CultureInfo.InvariantCulture) == 0)
					{
						isSignedOrEncrypted = true;
						return;
					}
					if (string.Compare(_Sub, "x-pkcs7-mime", true, System.Globalization.CultureInfo.InvariantCulture) == 0)
					{
						isSignedOrEncrypted = true;
						return;
					}
				}
				if (string.Compare(_Main, "multipart", true, System.Globalization.CultureInfo.InvariantCulture) == 0 && _Sub != null && string.Compare(_Sub, "signed", true, System.Globalization.CultureInfo.InvariantCulture) == 0)
				{
					isSignedOrEncrypted = true;
					return;
				}

				// A non-text part met at top level counts as an attachment.
				if (kind == ImapMessagePartKind.None && string.Compare(_Main, "text", true, System.Globalization.CultureInfo.InvariantCulture) != 0) kind = ImapMessagePartKind.Attachment;

				if (_Sub == null) _Sub = "unknown";
				else _Sub = _Sub.ToLower(System.Globalization.CultureInfo.InvariantCulture);

				string _ContentID = structure.Quatezo_ODF(3);
				string _Description = structure.Quatezo_ODF(4);
				string _ContentTransferEncoding = structure.Quatezo_ODF(5);
				if (_ContentTransferEncoding == null) _ContentTransferEncoding = "7bit";
				else _ContentTransferEncoding = _ContentTransferEncoding.ToLower(System.Globalization.CultureInfo.InvariantCulture);
				uint _Length = ImapUtils.Quatezo_SDF(structure.Quatezo_ODF(6), 0);

				ImapList _Parameters = structure.Quatezo_HAF(2) as ImapList;
				string _Charset = null;
				string _FileName = null;
				if (_Parameters != null)
				{
					// Parameters come as name, value pairs; stepping by two and stopping one short
					// skips an unpaired last name. The first charset and first name win over
					// repeats.
					for(int i = 0; i < _Parameters.Quatezo_MAD - 1; i += 2)
					{
						string _Name = _Parameters.Quatezo_ODF(i);
						string _Value = _Parameters.Quatezo_ODF(i + 1, true);
						if (string.Compare(_Name, "charset", true, System.Globalization.CultureInfo.InvariantCulture) == 0)
						{
							if (_Charset == null) _Charset = _Value;
						}
						else if (string.Compare(_Name, "name", true, System.Globalization.CultureInfo.InvariantCulture) == 0)
						{
							if (_FileName == null) _FileName = _Value;
						}
					}
				}
				// With no name parameter, the description is used as the file name.
				if (_FileName == null) _FileName = _Description;
				if (section.Length == 0) section = "TEXT";
				else section = section.Substring(0, section.Length - 1);

				ImapMessagePart _Part = new ImapMessagePart(_Main, _Sub, _ContentID, _Charset, _ContentTransferEncoding, _FileName, _Length, section, kind);
				parts.Add(_Part);

				switch (_Part.Kind)
				{
					case ImapMessagePartKind.Attachment:
					{
						hasAttachment = true;
						break;
					}
					case ImapMessagePartKind.LinkedResource:
					{
						hasResources = true;
						break;
					}
				}
			}
		}

		private static MailAddressCollection ParseAddresses(object addresses)
		{
			MailAddressCollection _Result = new MailAddressCollection();

			ImapList _List = addresses as ImapList;
			if (_List == null) return _Result;

			for(int i = 0; i < _List.Quatezo_MAD; i++)
			{
				ImapList _Item = _List.Quatezo_HAF(i) as ImapList;
				if (_Item != null && _Item.Quatezo_MAD >= 4)
				{
					string _DisplayName = _Item.Quatezo_ODF(0, true);
					string _Name = _Item.Quatezo_ODF(2);
					string _Host = _Item.Quatezo_ODF(3);

					// The display name goes through a Subject header to decode encoded words the
					// same way a subject is decoded.
					if (_DisplayName != null) _DisplayName = new MailHeader("Subject", _DisplayName).Value.ToString();
					MailAddress _Address;
					// Without a mailbox name, or without a host, only a display name is stored,
					// with no address.
					if (_Name != null && _Name.Length > 0)
					{
						if (_Host != null && _Host.Length > 0) 	_Address = new MailAddress(_Name + "@" + _Host, _DisplayName);
						else 									_Address = new MailAddress((string)null, _Name);
					}
					else 										_Address = new MailAddress((string)null, _DisplayName);

					_Result.Quatezo_Y5C(_Address);
				}
			}
			return _Result;
		}

		public int SequenceNumber
		{
			get
			{
				return sequenceNumber;
			}
		}

		public string UniqueId
		{
			get
			{
				return uniqueId;
			}
		}

		public ImapMessageFlags Flags
		{
			get
			{
				return flags;
			}
		}

		public string[] GetKeywords()
		{
			if (keywords == null) return new string[0];
			return (string[])keywords.Clone();
		}

		public bool IsAnswered
		{
			get
			{
				return ((flags & ImapMessageFlags.Answered) != 0);
			}
		}

		public bool IsDeleted
		{
			get
			{
				return ((flags & ImapMessageFlags.Deleted) != 0);
			}
		}

		public bool IsDraft
		{
			get
			{
				return ((flags & ImapMessageFlags.Draft) != 0);
			}
		}

		public bool IsFlagged
		{
			get
			{
				return ((flags & ImapMessageFlags.Flagged) != 0);
			}
		}

		public bool IsRecent
		{
			get
			{
				return ((flags & ImapMessageFlags.Recent) != 0);
			}
		}

		public bool IsSeen
		{
			get
			{
				return ((flags & ImapMessageFlags.Seen) != 0);
			}
		}

		public long Size
		{
			get
			{
				return size;
			}
		}

		public MailDateTime Date
		{
			get
			{
				return messageData.Quatezo_MEF;
			}
		}

		public MailDateTime ReceivedDate
		{
			get
			{
				return receivedDate;
			}
		}

		public MailAddressCollection From
		{
			get
			{
				return messageData.Quatezo_ALF;
			}
		}

		public MailAddress Sender
		{
			get
			{
				MailAddress _Del = messageData.Quatezo_BLF;
				if (_Del != null) return _Del;
				else if (messageData.Quatezo_ALF.Count > 0) return messageData.Quatezo_ALF[0];
				else return null;
			}
		}

		public MailAddressCollection ReplyTo
		{
			get
			{
				return messageData.Quatezo_CLF;
			}
		}

		public MailAddressCollection To
		{
			get
			{
				return messageData.Quatezo_DLF;
			}
		}

		public MailAddressCollection CC
		{
			get
			{
				return messageData.Quatezo_ELF;
			}
		}

		public MailAddressCollection Bcc
		{
			get
			{
				return messageData.Quatezo_FLF;
			}
		}

		public MessageIdentifier MessageId
		{
			get
			{
				return messageData.Quatezo_LEF;
			}
		}

		public MessageIdentifierCollection InReplyTo
		{
			get
			{
				return messageData.Quatezo_GLF;
			}
		}

		public string Subject
		{
			get
			{
				return messageData.Quatezo_P4D;
			}
		}

		public MailHeaderCollection Headers
		{
			get
			{
				return messageData.Quatezo_PJF;
			}
		}

		public bool HasBodyHtml
		{
			get
			{
				return bodyHtml != null;
			}
		}

		public bool HasBodyText
		{
			get
			{
				return bodyText != null;
			}
		}

		public string BodyHtml
		{
			get
			{
				// Returns an empty string when no HTML body was fetched; use HasBodyHtml to tell
				// the cases apart.
				if (bodyHtml == null) return "";
				return bodyHtml;
			}
		}

		public string BodyText
		{
			get
			{
				if (bodyText == null) return "";
				return bodyText;
			}
		}

		public bool HasAttachment
		{
			get
			{
				return hasAttachment;
			}
		}

		public bool HasResources
		{
			get
			{
				return hasResources;
			}
		}

		public ImapMessagePart[] GetParts()
		{
			ImapMessagePart[] _Result = new ImapMessagePart[parts.Count];
			for (int i = 0; i < parts.Count; i++) _Result[i] = (ImapMessagePart)parts[i];
			return _Result;
		}

		public bool IsSignedOrEncrypted
		{
			get
			{
				return isSignedOrEncrypted;
			}
		}
	}
}

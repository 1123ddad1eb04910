/*
 * Holds what an IMAP FETCH response reported about one message and turns each fetched item into
 * fields that the public properties read. The owner creates it with a sequence number and the
 * requested EnvelopeParts, then calls SetFetchItem once per item. Header blocks, whole messages
 * and ENVELOPE lists are each parsed into the shared messageData, so whichever of them is handled
 * last decides what the header properties return. BODY structure lists are walked recursively to
 * fill the parts list and the attachment, resource and signed flags. Parse failures are not thrown
 * to the caller; they clear bits in validFields and are kept as HeadersParsingError or
 * BodyParsingError.
 */
using System;
using System.IO;

namespace Quatezo.Net.Mail
{
	[Serializable]
	public sealed class ImapMessage
	{
		private int 							sequenceNumber;
		private string 							uniqueId;
		private ImapMessageFlags 				flags;
		/// <summary>
		/// Null when the last FLAGS list held no keywords; GetKeywords turns that into an empty
		/// array.
		/// </summary>
		private string[] 						keywords;
		/// <summary>
		/// Starts as an empty message in the constructor, and every parse path, including its
		/// failure branches, replaces it with another MimeMessage, so the header properties read it
		/// without a null check.
		/// </summary>
		private MimeMessage 							messageData;
		/// <summary>
		/// Starts as the parts the caller asked for; parse failures and RetainParts only clear bits
		/// from it and never add any.
		/// </summary>
		private EnvelopeParts 					validFields;
		private long 							size;
		private MailDateTime 					receivedDate;
		private Exception 						headersParsingError;
		private Exception 						bodyParsingError;
		/// <summary>
		/// rawHeaders and rawMessage are stored before any parsing is tried, so they hold the
		/// received bytes even when parsing them failed.
		/// </summary>
		private byte[] 							rawHeaders;
		private byte[] 							rawMessage;
		private string 							bodyText;
		private string 							bodyHtml;
		private bool 							hasAttachment;
		private bool 							hasResources;
		private bool 							isSignedOrEncrypted;
		/// <summary>
		/// Leaf parts in the depth-first order ParseBodyStructure meets them; a second BODY item
		/// would append to this list rather than replace it.
		/// </summary>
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

		/// <summary>
		/// Hands out a copy so callers cannot change the stored bytes; the internal RawHeaders
		/// property returns the stored array itself.
		/// </summary>
		public byte[] GetRawHeaders()
		{
			if (rawHeaders == null) return null;
			return (byte[])rawHeaders.Clone();
		}

		/// <summary>
		/// Drops the UID and sequence number unless fields asks for them, and clears the Bodies bit
		/// when neither body arrived, so ValidFields does not claim bodies that are absent.
		/// </summary>
		internal void RetainParts(EnvelopeParts fields)
		{
			if ((fields & EnvelopeParts.UniqueId) != EnvelopeParts.UniqueId) uniqueId = null;
			if ((fields & EnvelopeParts.SequenceNumber) != EnvelopeParts.SequenceNumber) sequenceNumber = 0;
			if (bodyText == null && bodyHtml == null) validFields &= ~EnvelopeParts.Bodies;
		}

		internal byte[] RawHeaders
		{
			get
			{
				return rawHeaders;
			}
		}

		internal byte[] RawMessage
		{
			get
			{
				return rawMessage;
			}
		}

		/// <summary>
		/// Flags start at None and messageData at an empty message until fetch items arrive.
		/// </summary>
		internal ImapMessage(int number, EnvelopeParts fields)
		{
			sequenceNumber = number;
			flags = ImapMessageFlags.None;
			messageData = new MimeMessage();
			validFields = fields;
		}

		/// <summary>
		/// Dispatches one FETCH item by name; the casts expect a byte array for literal data, an
		/// ImapList for parenthesised data, a string for UID and a Stream for the two body items.
		/// Unknown names are ignored, and for most items a value of the wrong shape leaves the
		/// fields unchanged.
		/// </summary>
		internal void SetFetchItem(string name, object value, bool parseHeaders)
		{
			ImapList _Collection = value as ImapList;
			byte[] _Array = value as byte[];
	
			switch (name)
			{
				case "BODY.PLAIN":
				case "BODY.HTML":
				{
					Stream _Stream = value as Stream;
					// ParseBody closes this stream whether parsing succeeds or fails.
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
						// With parseHeaders false only the raw bytes are kept, and the header
						// properties keep whatever messageData already held.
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
						// Same rule as for the whole message: raw bytes always kept, headers
						// parsed only when asked.
						if (parseHeaders) ParseHeaders(_Array);
					}
					break;
				}
				case "RFC822.SIZE":
				{
					size = ImapUtils.ParseLong(ImapList.ConvertToString(value, System.Text.Encoding.ASCII), 0);
					break;
				}
				case "ENVELOPE":
				{
					// A later ENVELOPE replaces any messageData built from raw headers, and the
					// reverse holds too.
					if (_Collection != null) ParseEnvelope(_Collection);
					break;
				}
				case "FLAGS":
				{
					if (_Collection != null)
					{
						flags = ImapUtils.ParseFlags(_Collection);
						keywords = ImapUtils.GetKeywords(_Collection);
						// The Keywords bit mirrors whether any keywords were found, so a later
						// FLAGS list without keywords clears it again.
						if (keywords != null) flags |= ImapMessageFlags.Keywords;
						else flags &= ~ImapMessageFlags.Keywords;
					}
					break;
				}
				case "UID":
				{
					// A value that is not a string leaves uniqueId null.
					uniqueId = value as string;
					break;
				}
				case "INTERNALDATE":
				{
					string _Value = ImapList.ConvertToString(value, System.Text.Encoding.ASCII);
					// The date text goes through the Date header parser; if its value is not a
					// MailDateTime, receivedDate becomes null.
					if (_Value != null) receivedDate = new MailHeader("Date", _Value).Value as MailDateTime;
					break;
				}
				case "BODY":
				{
					// The top level starts with an empty section path and no kind;
					// ParseBodyStructure fills in section numbers and kinds as it descends.
					if (_Collection != null) ParseBodyStructure(_Collection, "", ImapMessagePartKind.None);
					break;
				}
			}
		}

		/// <summary>
		/// Loads the stream as one unsplit MIME message and keeps its BodyText as the plain or HTML
		/// body according to name. On a MimeException the Bodies bit is cleared, the error is kept
		/// and neither body field changes.
		/// </summary>
		private void ParseBody(string name, Stream stream)
		{
			string _Body;
			try
			{
				MimeMessage _Data = new MimeMessage();
				_Data.LoadOptions = MimeLoadOptions.DoNotSplitParts;
				_Data.Load(stream);
				_Body = _Data.BodyText;
			}
			catch (MimeException ex)
			{
				validFields &= ~EnvelopeParts.Bodies;
				bodyParsingError = ex;
				return;
			}
			finally
			{
				// Runs on success and on failure alike, so the passed stream is always closed
				// here.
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

		/// <summary>
		/// On failure validFields is narrowed to the bits it shares with SimpleParts, and
		/// messageData becomes an empty message with a marker subject, so header properties still
		/// return values.
		/// </summary>
		private void ParseHeaders(byte[] headers)
		{
			try
			{
				MemoryStream _Stream = new MemoryStream(headers, false);
				MimeMessage _Data = new MimeMessage();
				_Data.LoadOptions = MimeLoadOptions.DoNotSplitParts;
				_Data.Load(_Stream);
				messageData = _Data;
			}
			catch (MimeException ex)
			{
				validFields &= EnvelopeParts.SimpleParts;
				headersParsingError = ex;

				messageData = new MimeMessage();
				messageData.Subject = "Unparsable headers.";
			}
		}

		/// <summary>
		/// Rebuilds a MimeMessage from the ENVELOPE list in its fixed order: date, subject, from,
		/// sender, reply-to, to, cc, bcc, in-reply-to, message-id. Fewer than ten items raises an
		/// ImapException that this method's own catch handles, so each failure ends with
		/// SimpleParts cleared, the error kept and a placeholder message.
		/// </summary>
		private void ParseEnvelope(ImapList envelope)
		{
			try
			{
				if (envelope.Count < 10) throw new ImapException("Unable to parse server response.", MailClientExceptionStatus.ParsingError);

				MimeMessage _Message = new MimeMessage();

				string _Date = envelope.GetString(0);
				if (_Date != null) _Message.Headers.Add("Date", _Date);

				string _Subject = envelope.GetString(1, true);
				if (_Subject != null) _Message.Headers.Add("Subject", _Subject);

				_Message.Headers.Add(new MailHeader("From", ParseAddresses(envelope.GetItem(2))));
				MailAddressCollection _Del = ParseAddresses(envelope.GetItem(3));
				// Only the first sender address is kept, and the header is left out when the list
				// is empty.
				if (_Del.Count > 0) _Message.Headers.Add(new MailHeader("Sender", _Del[0]));
				_Message.Headers.Add(new MailHeader("Reply-To", ParseAddresses(envelope.GetItem(4))));
				_Message.Headers.Add(new MailHeader("To", ParseAddresses(envelope.GetItem(5))));
				_Message.Headers.Add(new MailHeader("Cc", ParseAddresses(envelope.GetItem(6))));
				_Message.Headers.Add(new MailHeader("Bcc", ParseAddresses(envelope.GetItem(7))));

				string _InReplyTo = envelope.GetString(8);
				if (_InReplyTo != null) _Message.Headers.Add("In-Reply-To", _InReplyTo);

				string _ID = envelope.GetString(9);
				if (_ID != null) _Message.Headers.Add("Message-ID", _ID);

				messageData = _Message;
			}
			catch (ImapException ex)
			{
				validFields &= ~EnvelopeParts.SimpleParts;
				headersParsingError = ex;

				messageData = new MimeMessage();
				messageData.Subject = "Unparsable envelope.";
			}
			catch (MimeException ex)
			{
				validFields &= ~EnvelopeParts.SimpleParts;
				headersParsingError = ex;

				messageData = new MimeMessage();
				messageData.Subject = "Unparsable envelope.";
			}
		}

		/// <summary>
		/// Walks a BODYSTRUCTURE list recursively and adds one ImapMessagePart per leaf. section
		/// carries the parent's dotted path with a trailing dot, and kind carries what the parent
		/// decided its children are. A list whose first item yields no string is handled as a
		/// multipart: its leading nested lists are the children and the first non-list item after
		/// them is the subtype.
		/// </summary>
		private void ParseBodyStructure(ImapList structure, string section, ImapMessagePartKind kind)
		{
			if (structure.Count < 2) return;

			string _Main = structure.GetString(0);
			if (_Main == null)
			{
				string _Sub = null;
				int _Length = 0;
				// _Length counts the leading child lists; e.g. children (a)(b) followed by "mixed"
				// give _Length 2 and _Sub "mixed".
				for (int i = 0; i < structure.Count; i++)
				{
					if (structure.GetItem(i) is ImapList)
					{
						_Length = i + 1;
					}
					else
					{
						_Sub = structure.GetString(i);
						break;
					}
				}
 
				// Without a subtype after the children, nothing is recorded for this multipart.
				if (_Sub != null)
				{
					if (string.Compare(_Sub, "signed", true, System.Globalization.CultureInfo.InvariantCulture) == 0)
					{
						// Only the first child of a signed multipart is walked; the later children
						// add no parts.
						isSignedOrEncrypted = true;
	
						ImapList _SubCollection = structure.GetItem(0) as ImapList;
						if (_SubCollection != null) ParseBodyStructure(_SubCollection, section + "1.", kind);
					}
					else if (string.Compare(_Sub, "alternative", true, System.Globalization.CultureInfo.InvariantCulture) == 0)
					{
						// Each alternative is walked with the inherited kind, so all versions of a
						// body keep the kind of the multipart itself.
						for(int i = 0; i < _Length; i++)
						{
							ImapList _SubCollection = structure.GetItem(i) as ImapList;
							if (_SubCollection != null) ParseBodyStructure(_SubCollection, section + (i + 1) + ".", kind);
						}
					}
					else
					{
						// For any other multipart the first child inherits kind, and every later
						// child becomes a linked resource under related or an attachment
						// otherwise. E.g. a top-level mixed with (text/plain)(application/pdf)
						// gives section 1 with kind None and section 2 with kind Attachment.
						ImapList _SubCollection = structure.GetItem(0) as ImapList;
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
							_SubCollection = structure.GetItem(i) as ImapList;
							if (_SubCollection != null) ParseBodyStructure(_SubCollection, section + (i + 1) + ".", kind);
						}
					}
				}
			}
			else
			{
				// A leaf needs at least type, subtype, parameters, id, description and encoding;
				// shorter lists are dropped without a part.
				if (structure.Count < 6) return;

				string _Sub = structure.GetString(1);
				if (string.Compare(_Main, "application", true, System.Globalization.CultureInfo.InvariantCulture) == 0 && _Sub != null)
				{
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
				// A multipart/signed seen as a leaf likewise marks the message and adds no part.
				if (string.Compare(_Main, "multipart", true, System.Globalization.CultureInfo.InvariantCulture) == 0 && _Sub != null && string.Compare(_Sub, "signed", true, System.Globalization.CultureInfo.InvariantCulture) == 0)
				{
					isSignedOrEncrypted = true;
					return;
				}

				// Only text parts can stay at kind None; any other type without an inherited kind
				// counts as an attachment.
				if (kind == ImapMessagePartKind.None && string.Compare(_Main, "text", true, System.Globalization.CultureInfo.InvariantCulture) != 0) kind = ImapMessagePartKind.Attachment;

				// Subtype and encoding are lowercased for the part; a missing subtype becomes
				// "unknown" and a missing encoding "7bit".
				if (_Sub == null) _Sub = "unknown";
				else _Sub = _Sub.ToLower(System.Globalization.CultureInfo.InvariantCulture);

				string _ContentID = structure.GetString(3);
				string _Description = structure.GetString(4);
				string _ContentTransferEncoding = structure.GetString(5);
				if (_ContentTransferEncoding == null) _ContentTransferEncoding = "7bit";
				else _ContentTransferEncoding = _ContentTransferEncoding.ToLower(System.Globalization.CultureInfo.InvariantCulture);
				// Item 6 of a leaf is its size in bytes.
				uint _Length = ImapUtils.ParseUInt(structure.GetString(6), 0);

				ImapList _Parameters = structure.GetItem(2) as ImapList;
				string _Charset = null;
				string _FileName = null;
				if (_Parameters != null)
				{
					// Parameters come as name, value pairs; the bound Count - 1 skips an unpaired
					// last name, and for a repeated name the first value wins.
					for(int i = 0; i < _Parameters.Count - 1; i += 2)
					{
						string _Name = _Parameters.GetString(i);
						string _Value = _Parameters.GetString(i + 1, true);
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
				// Without a name parameter the part description stands in as the file name.
				if (_FileName == null) _FileName = _Description;
				// Strips the trailing dot from the path, e.g. "1.2." becomes "1.2"; a message that
				// is not multipart has an empty path and gets TEXT.
				if (section.Length == 0) section = "TEXT";
				else section = section.Substring(0, section.Length - 1);

				ImapMessagePart _Part = new ImapMessagePart(_Main, _Sub, _ContentID, _Charset, _ContentTransferEncoding, _FileName, _Length, section, kind);
				parts.Add(_Part);

				// The message-level flags follow the kind of each added part.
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

		/// <summary>
		/// Turns an ENVELOPE address list into a collection; a value that is not a list gives an
		/// empty collection, and entries that are not lists or have fewer than four items are
		/// skipped. Items 0, 2 and 3 are the display name, mailbox and host.
		/// </summary>
		private static MailAddressCollection ParseAddresses(object addresses)
		{
			MailAddressCollection _Result = new MailAddressCollection();

			ImapList _List = addresses as ImapList;
			if (_List == null) return _Result;

			for(int i = 0; i < _List.Count; i++)
			{
				ImapList _Item = _List.GetItem(i) as ImapList;
				if (_Item != null && _Item.Count >= 4)
				{
					string _DisplayName = _Item.GetString(0, true);
					string _Name = _Item.GetString(2);
					string _Host = _Item.GetString(3);

					// The display name is run through a Subject header so it gets the same header
					// value parsing before being used as text.
					if (_DisplayName != null) _DisplayName = new MailHeader("Subject", _DisplayName).Value.ToString();
					MailAddress _Address;
					// Mailbox and host together give mailbox@host; a mailbox without host is
					// passed alone as the second argument, and with no mailbox the display name is
					// passed there.
					if (_Name != null && _Name.Length > 0)
					{
						if (_Host != null && _Host.Length > 0) 	_Address = new MailAddress(_Name + "@" + _Host, _DisplayName);
						else 									_Address = new MailAddress(null, _Name);
					}
					else 										_Address = new MailAddress(null, _DisplayName);

					_Result._Add_(_Address);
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
				return messageData.Date;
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
				return messageData.From;
			}
		}

		/// <summary>
		/// Falls back to the first From address when no Sender was parsed, and gives null only when
		/// From is empty too.
		/// </summary>
		public MailAddress Sender
		{
			get
			{
				MailAddress _Del = messageData.Sender;
				if (_Del != null) return _Del;
				else if (messageData.From.Count > 0) return messageData.From[0];
				else return null;
			}
		}

		public MailAddressCollection ReplyTo
		{
			get
			{
				return messageData.ReplyTo;
			}
		}

		public MailAddressCollection To
		{
			get
			{
				return messageData.To;
			}
		}

		public MailAddressCollection CC
		{
			get
			{
				return messageData.CC;
			}
		}

		public MailAddressCollection Bcc
		{
			get
			{
				return messageData.Bcc;
			}
		}

		public MessageIdentifier MessageId
		{
			get
			{
				return messageData.MessageId;
			}
		}

		public MessageIdentifierCollection InReplyTo
		{
			get
			{
				return messageData.InReplyTo;
			}
		}

		public string Subject
		{
			get
			{
				return messageData.Subject;
			}
		}

		public MailHeaderCollection Headers
		{
			get
			{
				return messageData.Headers;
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

		/// <summary>
		/// Returns an empty string when the HTML body never arrived or failed to parse; HasBodyHtml
		/// tells that apart from an empty body.
		/// </summary>
		public string BodyHtml
		{
			get
			{
				if (bodyHtml == null) return "";
				return bodyHtml;
			}
		}

		/// <summary>
		/// Returns an empty string when the plain body is absent; HasBodyText tells that apart from
		/// an empty body.
		/// </summary>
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

		/// <summary>
		/// Copies the parts into a new typed array on each call, in the order they were parsed.
		/// </summary>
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

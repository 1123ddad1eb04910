/*
 * Describes one leaf part of a message body as found in a BODY structure: content type, transfer
 * encoding, file name, size, kind and IMAP section path. The long constructor builds type and
 * encoding by parsing them as header values and falls back to application/octet-stream and binary
 * when that fails. Id packs the section and numeric transfer encoding into one string, and FromId
 * turns it back into a part that knows only those two. CreateMimeStream puts header lines before
 * fetched part bytes so they can be loaded as a MIME entity.
 */
using System;
using System.IO;

namespace Quatezo.Net.Mail
{
	[Serializable]
	public class ImapMessagePart
	{
		private readonly string 			subType;
		private readonly MessageIdentifier 	contentId;
		private readonly string 			fileName;
		private readonly long 				length;
		private readonly ContentType 		contentType;
		private readonly ContentTransferEncoding 			transferEncoding;
		private readonly string 			section;
		private readonly ImapMessagePartKind kind;

		internal string SubType
		{
			get
			{
				return subType;
			}
		}

		public MessageIdentifier ContentId
		{
			get
			{
				return contentId;
			}
		}

		public string FileName
		{
			get
			{
				return fileName;
			}
		}

		public long Length
		{
			get
			{
				return length;
			}
		}

		internal string Section
		{
			get
			{
				return section;
			}
		}

		public ImapMessagePartKind Kind
		{
			get
			{
				return kind;
			}
		}

		public ContentType ContentType
		{
			get
			{
				return contentType;
			}
		}

		internal ContentTransferEncoding ContentTransferEncoding
		{
			get
			{
				return transferEncoding;
			}
		}

		public string Id
		{
			get
			{
				// Section and the encoding's numeric enum value joined by a slash; FromId parses
				// this same form.
				return section + "/" + (int)transferEncoding.TransferEncoding;
			}
		}

		/// <summary>
		/// Accepts "section" or "section/encoding"; a second slash or a number that makes no valid
		/// ContentTransferEncoding throws ArgumentException. Without a slash the encoding is
		/// binary, and the content type is always application/octet-stream because the Id does not
		/// carry it.
		/// </summary>
		private ImapMessagePart(string sectionId)
		{
			if (sectionId == null) throw new ArgumentNullException("sectionId");
			string[] _SectionParts = sectionId.Split('/');
			if (_SectionParts.Length < 1 || _SectionParts.Length > 2) throw new ArgumentException("Specified section ID is invalid.", "sectionId");

			section = _SectionParts[0];

			int _Encoding;
			if (_SectionParts.Length == 2) 	_Encoding = ImapUtils.ParseInt(_SectionParts[1], 0);
			else 							_Encoding = (int)TransferEncoding.Binary;
			transferEncoding = new ContentTransferEncoding((TransferEncoding)_Encoding);
			if (!transferEncoding.IsValid) throw new ArgumentException("Specified section ID is invalid.", "sectionId");

			contentType = new ContentType("application/octet-stream");
		}

		internal static ImapMessagePart FromId(string sectionId)
		{
			return new ImapMessagePart(sectionId);
		}

		internal ImapMessagePart(string mainType, string subType, string contentId, string charset, string contentTransferEncoding, string fileName, long length, string section, ImapMessagePartKind kind)
		{
			// Only kind None, which ParseBodyStructure gives only to text parts, gets a default
			// us-ascii charset.
			if (kind == ImapMessagePartKind.None && charset == null) charset = "us-ascii";

			string _Content;
			if (charset != null) 	_Content = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}/{1}; charset={2}", mainType, subType, charset);
			else 					_Content = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}/{1}", mainType, subType);
			MailHeader _Header = new MailHeader("Content-Type", _Content);
			this.contentType = _Header.Value as ContentType;
			if (this.contentType == null) this.contentType = new ContentType("application/octet-stream");

			_Header = new MailHeader("Content-Transfer-Encoding", contentTransferEncoding);
			this.transferEncoding = _Header.Value as ContentTransferEncoding;
			if (this.transferEncoding == null || !this.transferEncoding.IsValid) this.transferEncoding = new ContentTransferEncoding(TransferEncoding.Binary);
			
			this.subType = subType;
			// An empty content ID is stored as null.
			this.contentId = (contentId == null || contentId.Length == 0) ? null : new MessageIdentifier(contentId);
			this.fileName = fileName;
			this.length = length;
			this.section = section;
			this.kind = kind;
		}

		/// <summary>
		/// Returns null unless data is a byte array; otherwise a new stream at position 0 holding
		/// ASCII header lines, a blank line, then the bytes unchanged.
		/// </summary>
		internal MemoryStream CreateMimeStream(object data)
		{
			byte[] _Array = data as byte[];
			if (_Array == null) return null;

			StringWriter _Info = new StringWriter();

			_Info.Write("Content-Type: ");
			contentType.Encode(_Info);
			_Info.Write("\r\n");

			_Info.Write("Content-Transfer-Encoding: ");
			transferEncoding.Encode(_Info);
			_Info.Write("\r\n");
			_Info.Write("\r\n");

			MemoryStream _Stream = new MemoryStream();
			byte[] _Header = System.Text.Encoding.ASCII.GetBytes(_Info.ToString());
			_Stream.Write(_Header, 0, _Header.Length);

			_Stream.Write(_Array, 0, _Array.Length);
			_Stream.Position = 0;

			return _Stream;
		}
	}
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Quatezo.Mail;

namespace Quatezo.Net.Mail
{
	/// <summary>
	/// A MIME entity (RFC 2045, 2046): header fields and either content or, for a multipart, its
	/// parts. Content is kept as it is transferred (encoded); an entity read from a stream keeps
	/// the bytes it was read from and writes them back unchanged until it or a part of it changes,
	/// so signed content stays byte for byte as it was.
	/// </summary>
	[Serializable]
	internal class MimeEntity
	{
		private MailHeaderCollection headers = new MailHeaderCollection();
		private byte[] rawHeaders;
		private int rawHeadersVersion;
		/// <summary>
		/// A leaf's encoded content; a multipart's body as read, or null when it is written from
		/// its parts.
		/// </summary>
		private byte[] body;
		private List<MimeEntity> parts;
		private bool changed;
		private bool readOnly;

		public MailHeaderCollection Headers
		{
			get { return headers; }
		}

		/// <summary>
		/// The Content-Type, text/plain in us-ascii when there is none or it does not parse.
		/// </summary>
		public ContentType ContentType
		{
			get
			{
				MailHeader header = headers["Content-Type"];
				return header != null && header.Value is ContentType ? (ContentType) header.Value : new ContentType("text/plain; charset=us-ascii");
			}
		}

		public TransferEncoding TransferEncoding
		{
			get
			{
				MailHeader header = headers["Content-Transfer-Encoding"];
				ContentTransferEncoding encoding = header == null ? null : header.Value as ContentTransferEncoding;
				return encoding != null && encoding.IsValid ? encoding.TransferEncoding : TransferEncoding.SevenBit;
			}
		}

		/// <summary>
		/// The parts of a multipart read or built with them, else null.
		/// </summary>
		public IList<MimeEntity> Parts
		{
			get { return parts; }
		}

		/// <summary>
		/// Set for the parts of signed content, which must not change.
		/// </summary>
		public bool IsReadOnly
		{
			get { return readOnly; }
		}

		private ContentType Disposition
		{
			get
			{
				MailHeader header = headers["Content-Disposition"];
				if (header == null) return null;
				try
				{
					return new ContentType(header.ToString());
				}
				catch (MimeException)
				{
					return null;
				}
			}
		}

		/// <summary>
		/// True when the Content-Disposition says "attachment".
		/// </summary>
		public bool IsAttachment
		{
			get
			{
				ContentType disposition = Disposition;
				return disposition != null && disposition.MediaType == "attachment";
			}
		}

		/// <summary>
		/// The Content-Disposition filename, else the Content-Type name.
		/// </summary>
		public string FileName
		{
			get
			{
				ContentType disposition = Disposition;
				return (disposition == null ? null : disposition.GetParameter("filename")) ?? ContentType.Name;
			}
		}

		public void LoadFromFile(string fileName, string name, string mediaType)
		{
			SetContent(File.ReadAllBytes(fileName), name, mediaType);
		}

		public void LoadFromStream(Stream stream, string name, string mediaType)
		{
			MemoryStream content = new MemoryStream();
			stream.CopyTo(content);
			SetContent(content.ToArray(), name, mediaType);
		}

		/// <summary>
		/// Makes this a leaf with the given content. Text goes quoted-printable, in the charset of
		/// the media type or else us-ascii or UTF-8 as the bytes read; anything else goes in base64.
		/// With a name, the part is an attachment of that file name.
		/// </summary>
		public void SetContent(byte[] data, string name, string mediaType)
		{
			if (readOnly) throw new MailException(MailStrings.CannotChangeReadOnlyMessage);
			ContentType type = new ContentType(mediaType);
			bool text = type.MediaType.StartsWith("text/", StringComparison.Ordinal);
			if (text && type.CharSet == null)
				type.SetParameter("charset", Array.TrueForAll(data, b => b < 128) ? "us-ascii" : IsUtf8(data) ? "utf-8" : null);
			if (name != null) type.SetParameter("name", name);
			headers.Set("Content-Type", type);
			headers.Set("Content-Transfer-Encoding", new ContentTransferEncoding(text ? TransferEncoding.QuotedPrintable : TransferEncoding.Base64));
			if (name != null) headers.Set("Content-Disposition", new ContentType("attachment; filename=" + MimeUtils.Quote(name, '"', '"')));
			else headers.Remove("Content-Disposition");
			body = Encode(data, text);
			parts = null;
			changed = true;
		}

		private static bool IsUtf8(byte[] data)
		{
			try
			{
				new UTF8Encoding(false, true).GetString(data);
				return true;
			}
			catch (ArgumentException)
			{
				return false;
			}
		}

		/// <summary>
		/// A text/plain or text/html leaf holding the text in UTF-8 (us-ascii when it is ASCII).
		/// </summary>
		public static MimeEntity CreateText(string text, string subtype)
		{
			MimeEntity entity = new MimeEntity();
			entity.SetContent(Encoding.UTF8.GetBytes(text), null, "text/" + subtype);
			return entity;
		}

		public static MimeEntity CreateMultipart(string subtype, IEnumerable<MimeEntity> parts)
		{
			MimeEntity entity = new MimeEntity();
			ContentType type = new ContentType("multipart/" + subtype);
			type.SetParameter("boundary", "=_" + Guid.NewGuid().ToString("N"));
			entity.headers.Add(new MailHeader("Content-Type", type));
			entity.parts = new List<MimeEntity>(parts);
			entity.changed = true;
			return entity;
		}

		/// <summary>
		/// Quoted-printable (text) or base64 content ends with a line break, so it reads back the
		/// same whatever follows it.
		/// </summary>
		private static byte[] Encode(byte[] data, bool text)
		{
			if (!text)
			{
				string base64 = Convert.ToBase64String(data, Base64FormattingOptions.InsertLineBreaks);
				return Encoding.ASCII.GetBytes(base64.Length == 0 ? "" : base64 + "\r\n");
			}
			MemoryStream output = new MemoryStream();
			QuotedPrintableEncodingStream encoder = new QuotedPrintableEncodingStream(output, false, true);
			encoder.Write(data, 0, data.Length);
			encoder.Close();
			byte[] encoded = output.ToArray();
			if (encoded.Length == 0 || encoded[encoded.Length - 1] == '\n') return encoded;
			byte[] ended = new byte[encoded.Length + 3];
			encoded.CopyTo(ended, 0);
			ended[encoded.Length] = (byte) '=';
			ended[encoded.Length + 1] = (byte) '\r';
			ended[encoded.Length + 2] = (byte) '\n';
			return ended;
		}

		/// <summary>
		/// The content with its transfer encoding undone (x-uuencode and unknown ones are kept as
		/// they are).
		/// </summary>
		public byte[] GetContent()
		{
			if (body == null || parts != null) return new byte[0];
			switch (TransferEncoding)
			{
				case TransferEncoding.Base64:
					StringBuilder base64 = new StringBuilder(body.Length);
					foreach (byte b in body)
					{
						if (b == '=') break;
						if (b >= 'A' && b <= 'Z' || b >= 'a' && b <= 'z' || b >= '0' && b <= '9' || b == '+' || b == '/') base64.Append((char) b);
					}
					if (base64.Length % 4 == 1) base64.Length--;
					return Convert.FromBase64String(base64.ToString().PadRight((base64.Length + 3) / 4 * 4, '='));
				case TransferEncoding.QuotedPrintable:
					MemoryStream output = new MemoryStream();
					QuotedPrintableDecodingStream decoder = new QuotedPrintableDecodingStream(output, true);
					decoder.Write(body, 0, body.Length);
					decoder.Close();
					return output.ToArray();
				default:
					return (byte[]) body.Clone();
			}
		}

		/// <summary>
		/// The content as text in its charset; an unknown or missing charset reads as UTF-8.
		/// </summary>
		public string GetText()
		{
			Encoding charset = MimeUtils.GetEncoding(ContentType.CharSet);
			if (charset == null || charset.CodePage == 20127) charset = Encoding.UTF8;
			return charset.GetString(GetContent());
		}

		/// <summary>
		/// Reads the whole stream as this entity; with tree set, multipart bodies are split into
		/// their parts.
		/// </summary>
		public void Load(Stream stream, bool tree)
		{
			MemoryStream data = new MemoryStream();
			stream.CopyTo(data);
			Parse(data.ToArray(), 0, (int) data.Length, tree, false);
		}

		private void Parse(byte[] data, int start, int end, bool tree, bool inSigned)
		{
			int bodyStart = end;
			for (int line = start; line < end; )
			{
				int next = Array.IndexOf(data, (byte) '\n', line, end - line);
				next = next < 0 ? end : next + 1;
				if (next - line == 1 || next - line == 2 && data[line] == '\r')
				{
					bodyStart = next;
					break;
				}
				line = next;
			}
			headers = ParseHeaders(data, start, bodyStart);
			rawHeaders = Copy(data, start, bodyStart);
			rawHeadersVersion = headers.Version;
			body = Copy(data, bodyStart, end);
			parts = null;
			changed = false;
			readOnly = inSigned;

			ContentType type = ContentType;
			string boundary = type.GetParameter("boundary");
			if (tree && type.MediaType.StartsWith("multipart/", StringComparison.Ordinal) && !string.IsNullOrEmpty(boundary))
				parts = ParseParts(data, bodyStart, end, boundary, tree, inSigned || type.MediaType == "multipart/signed");
			// A multipart whose boundary never comes keeps its body as content.
			if (parts != null && parts.Count == 0) parts = null;
		}

		private static byte[] Copy(byte[] data, int start, int end)
		{
			byte[] copy = new byte[end - start];
			Buffer.BlockCopy(data, start, copy, 0, copy.Length);
			return copy;
		}

		/// <summary>
		/// Header text is UTF-8 when it reads as UTF-8, else ISO-8859-1. Folded lines are joined.
		/// </summary>
		private static MailHeaderCollection ParseHeaders(byte[] data, int start, int end)
		{
			string text;
			try
			{
				text = new UTF8Encoding(false, true).GetString(data, start, end - start);
			}
			catch (ArgumentException)
			{
				text = Encoding.GetEncoding("iso-8859-1").GetString(data, start, end - start);
			}
			MailHeaderCollection result = new MailHeaderCollection();
			StringBuilder field = new StringBuilder();
			foreach (string line in (text + "\n").Split('\n'))
			{
				string content = line.TrimEnd('\r');
				if (content.Length > 0 && (content[0] == ' ' || content[0] == '\t'))
				{
					field.Append(content);
					continue;
				}
				// A line without a name, or with white space in it (an mbox "From " line), is no field.
				int colon = field.ToString().IndexOf(':');
				string name = colon > 0 ? field.ToString(0, colon).Trim() : "";
				if (name.Length > 0 && name.IndexOfAny(new char[] { ' ', '\t' }) < 0) result.Add(name, field.ToString(colon + 1, field.Length - colon - 1).TrimStart());
				field.Length = 0;
				field.Append(content);
			}
			return result;
		}

		/// <summary>
		/// Splits a multipart body at its boundary lines (RFC 2046 5.1.1). The line break before a
		/// boundary belongs to the boundary; preamble and epilogue are left out; without a closing
		/// boundary the last part runs to the end.
		/// </summary>
		private static List<MimeEntity> ParseParts(byte[] data, int start, int end, string boundary, bool tree, bool inSigned)
		{
			byte[] delimiter = Encoding.ASCII.GetBytes("--" + boundary);
			List<MimeEntity> result = new List<MimeEntity>();
			int partStart = -1;
			for (int line = start; line < end; )
			{
				int next = Array.IndexOf(data, (byte) '\n', line, end - line);
				next = next < 0 ? end : next + 1;
				bool closing;
				if (IsDelimiter(data, line, next, delimiter, out closing))
				{
					if (partStart >= 0)
					{
						int partEnd = line;
						if (partEnd > partStart && data[partEnd - 1] == '\n') partEnd--;
						if (partEnd > partStart && data[partEnd - 1] == '\r') partEnd--;
						result.Add(NewPart(data, partStart, partEnd, tree, inSigned));
					}
					if (closing) return result;
					partStart = next;
				}
				line = next;
			}
			if (partStart >= 0 && partStart < end) result.Add(NewPart(data, partStart, end, tree, inSigned));
			return result;
		}

		private static MimeEntity NewPart(byte[] data, int start, int end, bool tree, bool inSigned)
		{
			MimeEntity part = new MimeEntity();
			part.Parse(data, start, end, tree, inSigned);
			return part;
		}

		private static bool IsDelimiter(byte[] data, int line, int next, byte[] delimiter, out bool closing)
		{
			closing = false;
			if (next - line < delimiter.Length) return false;
			for (int i = 0; i < delimiter.Length; i++)
				if (data[line + i] != delimiter[i]) return false;
			int rest = line + delimiter.Length;
			if (rest + 1 < next && data[rest] == '-' && data[rest + 1] == '-')
			{
				closing = true;
				rest += 2;
			}
			for (; rest < next; rest++)
				if (data[rest] != ' ' && data[rest] != '\t' && data[rest] != '\r' && data[rest] != '\n') return false;
			return true;
		}

		/// <summary>
		/// True when this entity or one of its parts was changed since it was read, or was never
		/// read.
		/// </summary>
		public bool IsModified
		{
			get
			{
				if (changed || rawHeaders == null || headers.Version != rawHeadersVersion) return true;
				return parts != null && parts.Exists(p => p.IsModified);
			}
		}

		/// <summary>
		/// Writes the entity. A message (the top level) always writes its header fields anew and
		/// leaves Bcc out; a part writes them as read while they are unchanged.
		/// </summary>
		public void WriteTo(Stream output, bool message)
		{
			if (!message && rawHeaders != null && headers.Version == rawHeadersVersion)
			{
				output.Write(rawHeaders, 0, rawHeaders.Length);
			}
			else
			{
				StringWriter text = new StringWriter(CultureInfo.InvariantCulture);
				HeaderWriter writer = new HeaderWriter(text);
				foreach (MailHeader header in headers)
				{
					MailHeaderValueCollection list = header.Value as MailHeaderValueCollection;
					if (list != null && list.Count == 0 || message && string.Equals(header.Name, "Bcc", StringComparison.OrdinalIgnoreCase)) continue;
					header.Encode(writer);
				}
				writer.WriteLine();
				writer.Flush();
				byte[] bytes = Encoding.UTF8.GetBytes(text.ToString());
				output.Write(bytes, 0, bytes.Length);
			}

			if (parts == null || body != null && !changed && !parts.Exists(p => p.IsModified))
			{
				if (body != null) output.Write(body, 0, body.Length);
				return;
			}
			byte[] delimiter = Encoding.ASCII.GetBytes("--" + ContentType.GetParameter("boundary"));
			foreach (MimeEntity part in parts)
			{
				output.Write(delimiter, 0, delimiter.Length);
				output.Write(LineBreak, 0, 2);
				part.WriteTo(output, false);
				output.Write(LineBreak, 0, 2);
			}
			output.Write(delimiter, 0, delimiter.Length);
			output.Write(new byte[] { (byte) '-', (byte) '-', (byte) '\r', (byte) '\n' }, 0, 4);
		}

		private static readonly byte[] LineBreak = { (byte) '\r', (byte) '\n' };

		/// <summary>
		/// Takes the content of another entity, with its Content-* fields in place of this one's;
		/// the other fields stay.
		/// </summary>
		public void SetBody(MimeEntity source)
		{
			for (int i = headers.Count - 1; i >= 0; i--)
				if (headers[i].Name.StartsWith("Content-", StringComparison.OrdinalIgnoreCase)) headers.RemoveAt(i);
			foreach (MailHeader header in source.headers)
				if (header.Name.StartsWith("Content-", StringComparison.OrdinalIgnoreCase)) headers.Add(header);
			body = source.body;
			parts = source.parts;
			readOnly = false;
			changed = true;
		}
	}
}

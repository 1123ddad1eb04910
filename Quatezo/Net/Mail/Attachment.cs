using System;
using System.IO;

namespace Quatezo.Net.Mail
{
	/// <summary>
	/// A file attached to a message, sent in base64 (quoted-printable for text).
	/// </summary>
	[Serializable]
	public class Attachment : AttachmentBase
	{
		internal Attachment(MimeEntity entity) : base(entity)
		{
		}

		/// <summary>
		/// Attaches the file under its own name; without a media type it is
		/// application/octet-stream.
		/// </summary>
		public Attachment(string fileName, string mediaType = null)
		{
			MimePart.LoadFromFile(fileName, Path.GetFileName(fileName), mediaType ?? "application/octet-stream");
		}

		public Attachment(Stream contentStream, string name, string mediaType = null)
		{
			if (name == null) throw new ArgumentNullException("name");
			MimePart.LoadFromStream(contentStream, name, mediaType ?? "application/octet-stream");
		}

		/// <summary>
		/// The file name the attachment is sent under.
		/// </summary>
		public string Name
		{
			get { return MimePart.FileName; }
		}
	}
}

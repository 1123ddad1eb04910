using System;
using System.IO;

namespace Quatezo.Net.Mail
{
	/// <summary>
	/// A part of a message besides its text and HTML bodies: an alternate view or an attachment.
	/// </summary>
	[Serializable]
	public abstract class AttachmentBase
	{
		private readonly MimeEntity part;
		private bool contentChanged;

		protected AttachmentBase()
		{
			part = new MimeEntity();
		}

		internal AttachmentBase(MimeEntity entity)
		{
			part = entity;
		}

		internal MimeEntity MimePart
		{
			get { return part; }
		}

		public ContentType ContentType
		{
			get { return part.ContentType; }
		}

		/// <summary>
		/// The content, its transfer encoding undone.
		/// </summary>
		public Stream GetContentStream()
		{
			return new MemoryStream(part.GetContent(), false);
		}

		/// <summary>
		/// Tells the message holding this part that its content changed, so the message is built
		/// anew when it is next written.
		/// </summary>
		protected void OnContentChanged()
		{
			contentChanged = true;
		}

		internal bool ContentChanged
		{
			get { return contentChanged; }
			set { contentChanged = value; }
		}
	}
}

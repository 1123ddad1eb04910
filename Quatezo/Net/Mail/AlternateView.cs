/*
 * Holds an alternate body of a mail message, loading its content into the underlying MIME part
 * from a file or stream. Each load first rejects a read-only part with a MailException, then loads
 * with the given media type, or "text/plain" when none is given, and then calls OnContentChanged.
 * Constructors taking a file or stream chain to the parameterless one before loading.
 */
using System.IO;

namespace Quatezo.Net.Mail
{
	[System.Serializable]
	public class AlternateView : AttachmentBase
	{
        public void LoadContentFromFile(string fileName, string mediaType)
        {
            if (MimePart.IsReadOnly)
                throw new MailException("Cannot change read-only message.");
            MimePart.LoadFromFile(fileName, null, mediaType);
            // Runs only after the load returns, so a load that throws leaves no change
            // notification.
            OnContentChanged();
        }

        public void LoadContentFromFile(string fileName)
        {
            if (MimePart.IsReadOnly)
                throw new MailException("Cannot change read-only message.");
            MimePart.LoadFromFile(fileName, null, "text/plain");
            OnContentChanged();
        }

        public void LoadContentFromStream(Stream contentStream, string mediaType)
        {
            if (MimePart.IsReadOnly)
                throw new MailException("Cannot change read-only message.");
            MimePart.LoadFromStream(contentStream, null, mediaType);
            OnContentChanged();
        }

        public void LoadContentFromStream(Stream contentStream)
        {
            if (MimePart.IsReadOnly)
                throw new MailException("Cannot change read-only message.");

            MimePart.LoadFromStream(contentStream, null, "text/plain");
            OnContentChanged();
        }
		/// <summary>
		/// Wraps an existing entity as is; nothing is loaded here.
		/// </summary>
		internal AlternateView(MimeEntity entity) : base(entity)
		{
		}

		public AlternateView()
		{
		}

        public AlternateView(string fileName, string mediaType)
            : this()
        {
            LoadContentFromFile(fileName, mediaType);
        }

        public AlternateView(string fileName)
            : this()
        {
            LoadContentFromFile(fileName, "text/plain");
        }

		/// <summary>
		/// Loading happens during construction, so a read-only or failed load makes the constructor
		/// throw.
		/// </summary>
		public AlternateView(Stream  contentStream, string mediaType)
			: this()
		{
            LoadContentFromStream(contentStream, mediaType);
		}

		public AlternateView(Stream  contentStream)
			: this()
		{
            LoadContentFromStream(contentStream, "text/plain");
		}

	}


}

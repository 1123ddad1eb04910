/*
 * Maps Content-Transfer-Encoding text to a TransferEncoding value and writes the text back out,
 * keeping the spelling it was read with.
 */
using System;
using System.IO;

namespace Quatezo.Net.Mail
{
	/// <summary>
	/// A Content-Transfer-Encoding value. One not in TransferEncoding keeps its text and is not
	/// valid (IsValid).
	/// </summary>
	[Serializable]
	internal sealed class ContentTransferEncoding : IMailHeader
	{
		/// <summary>
		/// A name's index is taken as its TransferEncoding value, so this order must match that
		/// enum.
		/// </summary>
		private static readonly string[] Names = { "binary", "7bit", "8bit", "quoted-printable", "base64", "x-uuencode" };

		private readonly TransferEncoding encoding;
		private readonly string text;

		public ContentTransferEncoding(TransferEncoding encoding)
		{
			this.encoding = encoding;
			text = IsValid ? Names[(int) encoding] : encoding.ToString();
		}

		private ContentTransferEncoding(string text)
		{
			this.text = text.Trim();
			int index = Array.IndexOf(Names, this.text.ToLowerInvariant());
			// Lookup is case-blind on the trimmed text, so " Base64 " gives index 4 yet is written
			// back as "Base64"; "uuencode" and "x-uue" count as UUEncode, and any other name
			// leaves -1.
			if (index < 0 && (this.text.Equals("uuencode", StringComparison.OrdinalIgnoreCase) || this.text.Equals("x-uue", StringComparison.OrdinalIgnoreCase))) index = (int) TransferEncoding.UUEncode;
			encoding = (TransferEncoding) index;
		}

		internal static ContentTransferEncoding Parse(string text)
		{
			return new ContentTransferEncoding(text);
		}

		public bool IsValid
		{
			get { return Enum.IsDefined(typeof (TransferEncoding), encoding); }
		}

		public TransferEncoding TransferEncoding
		{
			get { return encoding; }
		}

		public void Encode(TextWriter writer)
		{
			writer.Write(text);
		}

		public override string ToString()
		{
			return text;
		}
	}
}

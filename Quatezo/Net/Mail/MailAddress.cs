using System;
using System.IO;

namespace Quatezo.Net.Mail
{
	/// <summary>
	/// A mailbox: an address with an optional display name. An entry read from an IMAP envelope may
	/// have a display name and no address.
	/// </summary>
	[Serializable]
	public sealed class MailAddress : IMailHeader
	{
		private readonly string address;
		private readonly string displayName;

		public MailAddress(string address, string displayName)
		{
			this.address = address;
			this.displayName = displayName;
		}

		public string Address
		{
			get { return address; }
		}

		public string DisplayName
		{
			get { return displayName; }
		}

		/// <summary>
		/// "Display Name &lt;address&gt;", or the one of the two that is there.
		/// </summary>
		public override string ToString()
		{
			if (string.IsNullOrEmpty(displayName)) return address ?? "";
			if (address == null) return displayName;
			return displayName + " <" + address + ">";
		}

		/// <summary>
		/// The display name goes as an atom, a quoted string or encoded words, whichever it needs.
		/// </summary>
		public void Encode(TextWriter writer)
		{
			if (!string.IsNullOrEmpty(displayName))
			{
				HeaderWordWriter.WriteWord(writer, displayName, false, false);
				if (address == null) return;
				writer.Write(" <");
				writer.Write(address);
				writer.Write('>');
				return;
			}
			writer.Write(address);
		}
	}
}

namespace Quatezo.Net.Mail
{
	/// <summary>
	/// How MimeMessage loads a message.
	/// </summary>
	internal enum MimeLoadOptions
	{
		/// <summary>The whole MIME tree is read.</summary>
		Default = 0,
		/// <summary>
		/// Multipart bodies are not split into parts: enough for header blocks and single body
		/// parts.
		/// </summary>
		DoNotSplitParts = 1
	}
}

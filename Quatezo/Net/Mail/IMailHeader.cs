using System.IO;

namespace Quatezo.Net.Mail
{
	/// <summary>
	/// A structured header value (addresses, a date, message IDs, a content type ...) that writes
	/// itself in its header form.
	/// </summary>
	public interface IMailHeader
	{
		void Encode(TextWriter writer);
	}
}

/*
 * Handler signature for item parse events that carry FtpItemParseEventArgs.
 */
namespace Quatezo.Net {
	public delegate void FtpItemParseEventHandler(object sender, FtpItemParseEventArgs e);
}

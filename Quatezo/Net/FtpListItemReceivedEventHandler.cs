/*
 * Handler signature for events that carry FtpListItemReceivedEventArgs for each received list
 * item.
 */
namespace Quatezo.Net {
	public delegate void FtpListItemReceivedEventHandler(object sender, FtpListItemReceivedEventArgs e);
}

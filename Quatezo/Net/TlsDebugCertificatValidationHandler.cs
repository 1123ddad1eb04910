
/*
 * Handler signature for TLS debug traces that carry FtpTraceStreamEventArgs.
 */
namespace Quatezo.Net {
	internal delegate void TlsDebugCertificatValidationHandler(object sender, FtpTraceStreamEventArgs e);
}

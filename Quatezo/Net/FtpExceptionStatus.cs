/*
 * Failure kinds for FTP errors, numbered 0 to 13 in order, with ConnectionFailed as the zero
 * default.
 */
namespace Quatezo.Net {
	public enum FtpExceptionStatus {
		ConnectionFailed = 0,
		ConnectionClosed = 1,
		SocketError = 2,
		UnknownHost = 3,
		NotFinished = 4,
		ProtocolError = 5,
		UnknownProxyHost = 6,
		ReceiveFailure = 7,
		UnknownError = 8,
		SendFailure = 9,
		InvalidResponse = 10,
		Timeout = 11,
		AsyncCallError = 12,
		OperationFailed = 13
	}
}

namespace Quatezo.Net.Mail
{
	/// <summary>
	/// What went wrong in a mail client operation, carried by its exceptions.
	/// </summary>
	public enum MailClientExceptionStatus
	{
		UnknownError = 0,
		ConnectionFailed = 1,
		ConnectionClosed = 2,
		SocketError = 3,
		SendFailure = 4,
		ReceiveFailure = 5,
		ProtocolError = 6,
		InvalidResponse = 7,
		ParsingError = 8,
		Timeout = 9,
		OperationAborted = 10
	}
}

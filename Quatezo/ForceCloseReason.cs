/// <summary>
/// Why a data connection is closed by force.
/// </summary>
internal enum ForceCloseReason
{
	ControlConnectionClosed = 0,
	ControlConnectionFailed = 1,
	ControlConnectionReuse = 2,
	UnableToAbort = 3,
	LocalIntervention = 4,
	ReadModeFinalGet = 5,
	WriteModePrematureReply = 6,
	WriteModeUnexpectedReply = 7,
	WriteModeServerError = 8,
	StreamClosed = 9
}

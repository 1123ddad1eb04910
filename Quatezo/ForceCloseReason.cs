/// <summary>
/// Why a data connection is closed by force.
/// </summary>
internal enum ForceCloseReason
{
	A,
	ControlConnectionClosed = A,
	B,
	ControlConnectionFailed = B,
	C,
	ControlConnectionReuse = C,
	D,
	UnableToAbort = D,
	E,
	LocalIntervention = E,
	F,
	ReadModeFinalGet = F,
	J,
	WriteModePrematureReply = J,
	K,
	WriteModeUnexpectedReply = K,
	M,
	WriteModeServerError = M,
	N,
	StreamClosed = N
}

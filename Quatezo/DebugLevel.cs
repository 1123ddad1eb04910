/// <summary>
/// How much the TLS socket reports through its Debug event: none, the main steps, or everything.
/// </summary>
internal enum DebugLevel
{
	None = 0,
	Off = None,
	Errors = Info,
	Info = 1,
	Verbose = 2,
}

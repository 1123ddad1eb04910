/// <summary>
/// How much the TLS socket reports through its Debug event: none, the main steps, or everything.
/// </summary>
internal enum DebugLevel
{
	A = 0,
	None = A,
	Off = A,
	B = 1,
	Errors = B,
	Info = B,
	C = 2,
	Verbose = C,
}

/// <summary>
/// State of a compressor: A needs input, B has output ready, C has finished.
/// </summary>
internal enum Quatezo_TK
{
	A,
	B,
	C
}

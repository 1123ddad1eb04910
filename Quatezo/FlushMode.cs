/// <summary>
/// Flush mode when feeding a compressor: A none, B flush what was fed so far, C finish the stream.
/// </summary>
internal enum FlushMode
{
	None,
	Sync,
	Finish
}

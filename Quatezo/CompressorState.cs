/// <summary>
/// State of a compressor: A needs input, B has output ready, C has finished.
/// </summary>
internal enum CompressorState
{
	NeedsInput,
	OutputReady,
	Finished
}

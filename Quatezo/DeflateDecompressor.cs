/// <summary>
/// Deflate decompressor (IMAP COMPRESS): feed the compressed bytes, then drain while the state is B.
/// </summary>
internal class DeflateDecompressor : DeflateCompressor
{
	public DeflateDecompressor()
		: base(true, false)
	{
	}

	/// <summary>Ends decompression.</summary>
	public void Finish()
	{
	}
}

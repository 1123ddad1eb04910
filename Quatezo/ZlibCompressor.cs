/// <summary>
/// The MODE Z compressor: zlib format (RFC 1950).
/// </summary>
internal class ZlibCompressor : DeflateCompressor
{
	public ZlibCompressor()
		: base(false, true)
	{
	}
}

/// <summary>
/// Deflate decompressor (IMAP COMPRESS): feed the compressed bytes, then drain while the state is B.
/// </summary>
internal class Quatezo_OK : Quatezo_LK
{
	public Quatezo_OK()
		: base(true, false)
	{
	}

	/// <summary>Ends decompression.</summary>
	public void Quatezo_U2B()
	{
	}
}

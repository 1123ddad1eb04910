/// <summary>
/// The MODE Z compressor: zlib format (RFC 1950).
/// </summary>
internal class Quatezo_BV : Quatezo_LK
{
	public Quatezo_BV()
		: base(false, true)
	{
	}

	public void Quatezo_P0E(byte[] buffer, int offset, int count, Quatezo_SK flush) { Quatezo_E1E(buffer, offset, count, flush); }

	public int Quatezo_URE(byte[] buffer, int offset, int count) { return Quatezo_JSE(buffer, offset, count); }
}

using System;
using ICSharpCode.SharpZipLib.Checksum;

/// <summary>
/// CRC-32 of the data fed so far (XCRC).
/// </summary>
internal class Quatezo_XN
{
	readonly Crc32 crc = new Crc32();

	public void Quatezo_URE(byte[] buffer, int offset, int count)
	{
		crc.Update(new ArraySegment<byte>(buffer, offset, count));
	}

	public uint Quatezo_RNG
	{
		get { return (uint)crc.Value; }
	}
}

using System;
using ICSharpCode.SharpZipLib.Checksum;

/// <summary>
/// CRC-32 of the data fed so far (XCRC).
/// </summary>
internal class Crc32Calculator
{
	readonly Crc32 crc = new Crc32();

	public void Update(byte[] buffer, int offset, int count)
	{
		crc.Update(new ArraySegment<byte>(buffer, offset, count));
	}

	public uint Value
	{
		get { return (uint)crc.Value; }
	}
}

using System.IO;
using ICSharpCode.SharpZipLib.Zip.Compression;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

/// <summary>
/// Reads a MODE Z download: inflates what it reads from the data stream (zlib format unless raw), and leaves that
/// stream open.
/// </summary>
internal class ZlibInputStream : InflaterInputStream
{
	public ZlibInputStream(Stream compressed, bool raw)
		: base(compressed, new Inflater(raw))
	{
		IsStreamOwner = false;
	}
}

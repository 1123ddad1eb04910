using System;
using ICSharpCode.SharpZipLib.Zip.Compression;

/// <summary>
/// Deflate compressor (IMAP COMPRESS, FTP MODE Z) over SharpZipLib: feed input, then drain output while the state
/// is B. Raw deflate by default; the zlib header and Adler-32 trailer on request.
/// </summary>
internal class DeflateCompressor
{
	readonly Deflater deflater;
	readonly Inflater inflater;
	byte[] output = new byte[16 * 1024];
	int outputOffset;
	int outputCount;

	public DeflateCompressor()
		: this(false, false)
	{
	}

	protected DeflateCompressor(bool decompress, bool zlibHeader)
	{
		if (decompress)
			inflater = new Inflater(!zlibHeader);
		else
			deflater = new Deflater(Deflater.DEFAULT_COMPRESSION, !zlibHeader);
	}

	/// <summary>A needs input, B has output to drain, C has finished.</summary>
	public CompressorState State
	{
		get
		{
			if (outputCount > 0)
				return CompressorState.OutputReady;
			return (deflater != null ? deflater.IsFinished : inflater.IsFinished) ? CompressorState.Finished : CompressorState.NeedsInput;
		}
	}

	/// <summary>Feeds input; B flushes everything fed so far, C ends the stream.</summary>
	public void Feed(byte[] buffer, int offset, int count, FlushMode flush)
	{
		if (deflater != null)
		{
			deflater.SetInput(buffer, offset, count);
			if (flush == FlushMode.Sync)
				deflater.Flush();
			else if (flush == FlushMode.Finish)
				deflater.Finish();
		}
		else
		{
			inflater.SetInput(buffer, offset, count);
		}
		Pump();
	}

	/// <summary>Takes up to count bytes of output; returns how many.</summary>
	public int Drain(byte[] buffer, int offset, int count)
	{
		int n = Math.Min(count, outputCount);
		Array.Copy(output, outputOffset, buffer, offset, n);
		outputOffset += n;
		outputCount -= n;
		if (outputCount == 0)
			Pump();
		return n;
	}

	void Pump()
	{
		if (outputCount == 0)
			outputOffset = 0;
		while (true)
		{
			int start = outputOffset + outputCount;
			if (start == output.Length)
			{
				if (outputOffset > 0)
				{
					Array.Copy(output, outputOffset, output, 0, outputCount);
					outputOffset = 0;
				}
				else
				{
					Array.Resize(ref output, output.Length * 2);
				}
				start = outputOffset + outputCount;
			}
			int n = deflater != null ? deflater.Deflate(output, start, output.Length - start) : inflater.Inflate(output, start, output.Length - start);
			if (n == 0)
				break;
			outputCount += n;
		}
	}
}

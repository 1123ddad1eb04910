/*
 * Wraps another stream and keeps its own copy of the current offset. Before each read, write or
 * length change, it moves the inner stream back to that offset, then copies the inner position
 * back. Code that moves the inner stream directly doesn't shift where this wrapper reads or
 * writes.
 */
using System.IO;

class PositionTrackingStream : Stream
{
	private Stream baseStream;
	private long position;
	
	public PositionTrackingStream(Stream stream)
	{
		baseStream = stream;
	}

	public override long Length
	{
		get { return baseStream.Length; }
	}

	public override void SetLength(long value)
	{
		baseStream.Position = position;
		baseStream.SetLength(value);
		position = baseStream.Position;
	}

	public override long Position
	{
		get {
			return position;
		}
		set {
			baseStream.Position = value;
			position = baseStream.Position;
		}
	}

	public override long Seek(long offset, SeekOrigin origin)
	{
		if (origin == SeekOrigin.Current) {
			// Current is resolved from the tracked offset, not the inner stream's: tracked 100
			// with offset -10 seeks from Begin to 90.
			position = baseStream.Seek(position + offset, SeekOrigin.Begin);
		} else {
			position = baseStream.Seek(offset, origin);
		}

		return position;
	}

	public override int Read(byte[] buffer, int offset, int count)
	{
		if (baseStream.Position != position) {
			baseStream.Position = position;
		}

		int bytesRead = baseStream.Read(buffer, offset, count);
		// Taken from the inner stream, so it matches wherever that stream stopped.
		position = baseStream.Position;
		return bytesRead;
	}

	public override void Write(byte[] buffer, int offset, int count)
	{
		if (baseStream.Position != position) {
			baseStream.Position = position;
		}

		baseStream.Write(buffer, offset, count);
		position = baseStream.Position;
	}

	public override bool CanRead{get {return baseStream.CanRead;}}
	public override bool CanSeek{get {return baseStream.CanSeek;}}
	public override bool CanWrite{get {return baseStream.CanWrite;}}
	public override void Flush(){ baseStream.Flush();}
}

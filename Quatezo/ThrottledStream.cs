using System;
using System.IO;
using System.Threading;

/// <summary>
/// The data stream as a transfer uses it: passes reads and writes on, waiting where needed so that no more than
/// <see cref="MaxDownloadSpeed"/> bytes a second are read or <see cref="MaxUploadSpeed"/> written (0: no limit).
/// </summary>
internal class ThrottledStream : Stream
{
	readonly Stream inner;
	readonly int start = Environment.TickCount;
	long bytes;

	public ThrottledStream(Stream inner)
	{
		this.inner = inner;
	}

	/// <summary>Maximum download speed, bytes a second.</summary>
	public int MaxDownloadSpeed;

	/// <summary>Maximum upload speed, bytes a second.</summary>
	public int MaxUploadSpeed;

	void Throttle(int count, int limit)
	{
		bytes += count;
		if (limit <= 0)
			return;
		long due = bytes * 1000 / limit - unchecked(Environment.TickCount - start);
		if (due > 0)
			Thread.Sleep((int)Math.Min(due, int.MaxValue));
	}

	public override int Read(byte[] buffer, int offset, int count)
	{
		int n = inner.Read(buffer, offset, count);
		Throttle(n, MaxDownloadSpeed);
		return n;
	}

	public override void Write(byte[] buffer, int offset, int count)
	{
		inner.Write(buffer, offset, count);
		Throttle(count, MaxUploadSpeed);
	}

	public override void Close()
	{
		inner.Close();
		base.Close();
	}

	public override bool CanRead { get { return inner.CanRead; } }
	public override bool CanWrite { get { return inner.CanWrite; } }
	public override bool CanSeek { get { return false; } }
	public override long Length { get { return inner.Length; } }
	public override long Position { get { return bytes; } set { throw new NotSupportedException(); } }
	public override void Flush() { inner.Flush(); }
	public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
	public override void SetLength(long value) { throw new NotSupportedException(); }
}

/*
 * Hands each LF-terminated line of what is written to the subclass's ProcessLine, without the LF
 * or a CR right before it. A line that lies wholly inside one Write call while nothing is pending
 * is passed straight from the caller's buffer. Otherwise its pieces are gathered in _line first.
 * Close passes any leftover bytes as a last line with lineEnd false.
 */
using System;
using System.IO;

namespace Quatezo.Net.Mail
{
	/// <summary>
	/// Write-only stream that hands what is written to ProcessLine one line at a time. A line ends at
	/// LF; the LF and a CR right before it are not passed, a lone CR is. Close passes an unfinished
	/// last line with lineEnd false.
	/// </summary>
	internal abstract class LineSplittingStream : Stream
	{
		/// <summary>
		/// Holds the start of a line whose LF has not arrived yet; only the first _count bytes are
		/// in use.
		/// </summary>
		byte[] _line = new byte[256];
		int _count;
		bool _closed;

		protected abstract void ProcessLine(byte[] buffer, int offset, int count, bool lineEnd);

		public override void Write(byte[] buffer, int offset, int count)
		{
			if (_closed)
				throw new ObjectDisposedException (GetType ().Name);
			int end = offset + count;
			while (offset < end)
			{
				int lf = Array.IndexOf (buffer, (byte)'\n', offset, end - offset);
				if (lf < 0)
				{
					Append (buffer, offset, end - offset);
					return;
				}
				if (_count == 0)
				{
					int length = lf - offset;
					// The length check keeps the CR test from reading the byte before offset,
					// which belongs to no line of this call.
					if (length > 0 && buffer [lf - 1] == '\r')
						length--;
					ProcessLine (buffer, offset, length, true);
				}
				else
				{
					Append (buffer, offset, lf - offset);
					int length = _count;
					// Testing the joined line catches a CR that ended the previous Write: "a\r"
					// and then "\n" gives the line "a".
					if (_line [length - 1] == '\r')
						length--;
					_count = 0;
					ProcessLine (_line, 0, length, true);
				}
				offset = lf + 1;
			}
		}

		void Append(byte[] buffer, int offset, int count)
		{
			// Growing to at least double the size keeps a long line built from many small writes
			// from being copied on every Write.
			if (_count + count > _line.Length)
				Array.Resize (ref _line, Math.Max (_line.Length * 2, _count + count));
			Buffer.BlockCopy (buffer, offset, _line, _count, count);
			_count += count;
		}

		public override void Close()
		{
			if (!_closed)
			{
				_closed = true;
				if (_count > 0)
				{
					int length = _count;
					_count = 0;
					ProcessLine (_line, 0, length, false);
				}
			}
			// base.Close still runs on a repeated Close.
			base.Close ();
		}

		public override void Flush()
		{
		}

		public override bool CanRead
		{
			get { return false; }
		}

		public override bool CanSeek
		{
			get { return false; }
		}

		public override bool CanWrite
		{
			get { return !_closed; }
		}

		public override long Length
		{
			get { throw new NotSupportedException (); }
		}

		public override long Position
		{
			get { throw new NotSupportedException (); }
			set { throw new NotSupportedException (); }
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			throw new NotSupportedException ();
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException ();
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException ();
		}
	}
}

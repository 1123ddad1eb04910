/*
 * Undoes dot-stuffing in line-oriented mail data: a leading '.' is removed from each line, and a
 * lone '.' segment at line start is recorded as the terminator instead of being written. Other
 * bytes go to the output with CRLF after each line end, and BytesWritten counts them all.
 */
using System.IO;

namespace Quatezo.Net.Mail
{
	internal class DotUnstuffingStream : LineSplittingStream
	{
		readonly Stream _output;
		long _bytesWritten = 0L;
		bool _terminatorFound = false;
		bool _dataAfterTerminator = false;
		bool _atLineStart = true;
		bool _splitOnCarriageReturn;

		public bool SplitOnCarriageReturn
		{
			get
			{
				return _splitOnCarriageReturn;
			}

			set
			{
				_splitOnCarriageReturn = value;
			}
		}

		public DotUnstuffingStream(Stream output)
		{
			_output = output;
		}

		public long BytesWritten
		{
			get
			{
				return _bytesWritten;
			}
		}

		public bool TerminatorFound
		{
			get
			{
				return _terminatorFound;
			}
		}

		public bool DataAfterTerminator
		{
			get
			{
				return _dataAfterTerminator;
			}
		}

		public override void Close()
		{
			base.Close ();
			_output.Close ();
		}

		public void ResetTerminator()
		{
			_terminatorFound = false;
		}

		protected override void ProcessLine(byte[] buffer, int offset, int count,
			bool lineEnd)
		{
			if (_terminatorFound)
				_dataAfterTerminator = true;

			if (_splitOnCarriageReturn)
			{
				// Each CR inside the segment ends a line: the text before it is processed
				// recursively with lineEnd true, the CR itself is dropped, and the scan restarts
				// on the rest, so "ab\rcd" emits "ab" as a line and then handles "cd".
				for (int i = 0; i < count; i++)
				{
					if (buffer [offset + i] == '\r')
					{
						ProcessLine (buffer, offset, i, true);
						i++;
						offset += i;
						count -= i;
						if (count == 0)
							return;
						i = -1;
					}
				}
			}

			if (_atLineStart &&
				count > 0 &&
				buffer [offset] == '.')
			{
				// A one-byte '.' at line start marks the end, while "..x" loses only its first dot
				// and is written as ".x".
				if (count == 1)
				{
					_terminatorFound = true;
					_dataAfterTerminator = false;
					_atLineStart = lineEnd;
					return;
				}

				offset++;
				count--;
			}
			_atLineStart = lineEnd;

			_output.Write (buffer, offset, count);
			_bytesWritten += count;

			if (lineEnd)
			{
				_output.WriteByte ((byte)'\r');
				_output.WriteByte ((byte)'\n');
				_bytesWritten += 2;
			}
		}
	}
}

/*
 * Decodes quoted-printable text: "=XX" hex escapes become single bytes, trailing blanks and a
 * trailing soft-break '=' are dropped at line ends, and CRLF follows each hard line end.
 */
using System.IO;

namespace Quatezo.Net.Mail
{
	internal class QuotedPrintableDecodingStream : LineSplittingStream
	{
		readonly Stream _output;
		readonly bool _closeOutput;
		bool _closing = false;

		public QuotedPrintableDecodingStream(Stream output, bool closeOutput)
		{
			_output = output;
			_closeOutput = closeOutput;
		}

		public override void Close()
		{
			_closing = true;
			base.Close ();
			if (_closeOutput)
				_output.Close ();
			else
				_output.Flush ();
		}

		public override void Flush()
		{
			_output.Flush ();
		}

		protected override void ProcessLine(byte[] buffer, int offset, int count,
			bool lineEnd)
		{
			// Trims from the end, so "abc= \t" loses the tab and the space and then the '=',
			// leaving "abc" with lineEnd cleared.
			if (lineEnd ||
				_closing)
				for (; count > 0; count--)
				{
					byte last = buffer [offset + count - 1];
					if (last == (byte)'=')
					{
						count--;
						lineEnd = false;
						break;
					}
					if (last != (byte)'\t' &&
						last != (byte)' ')
						break;
				}

			var start = offset;
			// Stopping two bytes short keeps i+2 in range, so an '=' among the last two bytes, or
			// one not followed by two hex digits, is copied as is.
			for (var i = offset; i < offset + count - 2; i++)
			{
				if (buffer [i] == (byte)'=')
				{
					var high = MimeUtils.ParseHexDigit (buffer [i + 1]);
					var low = MimeUtils.ParseHexDigit (buffer [i + 2]);
					if (high >= 0 && low >= 0)
					{
						if (i > start)
							_output.Write(buffer, start, i - start);
						_output.WriteByte ((byte)(16 * high + low));
						start = i + 3;
						i += 2;
					}
				}
			}
			_output.Write (buffer, start, offset + count - start);

			if (lineEnd)
			{
				_output.WriteByte ((byte)'\r');
				_output.WriteByte ((byte)'\n');
			}
		}
	}
}

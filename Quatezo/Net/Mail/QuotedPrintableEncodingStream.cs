/*
 * Encodes bytes as quoted-printable: bytes outside IsSafe become "=XX" in uppercase hex, and
 * "=\r\n" soft breaks keep lines within 76 characters. Text mode hands data to the line-splitting
 * base and writes CRLF at hard line ends. Binary mode encodes every byte directly, so CR and LF
 * are escaped too.
 */
using System.IO;

namespace Quatezo.Net.Mail
{
	internal class QuotedPrintableEncodingStream : LineSplittingStream
	{
		static readonly byte[] SoftLineBreak =
			{
				(byte)'=',
				(byte)'\r',
				(byte)'\n'
			};

		static readonly byte[] LineBreak =
			{
				(byte)'\r',
				(byte)'\n'
			};

		readonly byte[] _escape = { (byte)'=', 0, 0 };
		readonly Stream _output;
		readonly bool _binary;
		int _lineLength;
		bool _closing = false;
		readonly bool _escapeLineStart;

		public QuotedPrintableEncodingStream(Stream output, bool binary, bool escapeLineStart)
		{
			_output = output;
			_binary = binary;
			_escapeLineStart = escapeLineStart;
		}

		public override void Close()
		{
			_closing = true;
			base.Close ();
			_output.Close ();
		}

		public override void Flush()
		{
			_output.Flush ();
		}

		protected override void ProcessLine(byte[] buffer, int offset, int count,
			bool lineEnd)
		{
			for (int i = 0; i < count; i++)
			{
				byte value = buffer [offset++];
				bool literal = IsSafe (value);
				// Space and tab stay literal except as the last byte of a segment that ends a line
				// or arrives while closing, where "a " becomes "a=20".
				if (value == (byte)' ' ||
					value == (byte)'\t')
					if (!lineEnd && !_closing ||
						i < count - 1)
						literal = true;
				WriteEncoded (value, literal);
			}

			if (lineEnd)
			{
				_output.Write (LineBreak, 0, LineBreak.Length);
				_lineLength = 0;
			}
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			if (!_binary)
				base.Write (buffer, offset, count);
			else
			{
				for (int i = 0; i < count; i++)
				{
					byte value = buffer [offset++];
					WriteEncoded (value, IsSafe (value));
				}
			}
		}

		void WriteEncoded(byte value, bool literal)
		{
			if (literal)
			{
				// Literal bytes break at 75 and escapes break at 73, so a line's content never
				// passes 75 characters plus the soft break's '='.
				if (_lineLength >= 75)
				{
					_output.Write (SoftLineBreak, 0, SoftLineBreak.Length);
					_lineLength = 1;
				}
				else
					_lineLength++;
				// With escapeLineStart set, an 'F', '.' or '-' that starts a line, including after
				// a soft break, is escaped, which brings the counter to 3.
				if (_escapeLineStart &&
					_lineLength == 1)
					if (value == (byte)'F' ||
						value == (byte)'.' ||
						value == (byte)'-')
					{
						_escape [1] = ToHexDigit (value >> 4);
						_escape [2] = ToHexDigit (value & 15);
						_output.Write (_escape, 0, 3);
						_lineLength += 2;
						return;
					}
				_output.WriteByte (value);
				return;
			}

			if (_lineLength >= 73)
			{
				_output.Write (SoftLineBreak, 0, SoftLineBreak.Length);
				_lineLength = 3;
			}
			else
				_lineLength += 3;
			_escape [1] = ToHexDigit (value >> 4);
			_escape [2] = ToHexDigit (value & 15);
			_output.Write (_escape, 0, 3);
		}

		/// <summary>
		/// Accepts printable ASCII except space (32) and '=' (61).
		/// </summary>
		static bool IsSafe(byte value)
		{
			return
				33 <= value &&
				value <= 60 ||
				62 <= value &&
				value <= 126;
		}

		static byte ToHexDigit(int digit)
		{
			return (byte)(digit < 10 ? '0' + digit : 'A' + digit - 10);
		}
	}
}

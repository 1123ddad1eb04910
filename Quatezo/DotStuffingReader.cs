#pragma warning disable 1591

using System;
using System.IO;

/// <summary>
/// Contains low-level functions for SMTP communication.
/// </summary>
/// <remarks>
/// This stream wraps another stream and it manages stream in case of stuffing (adding '.' on start of each beginning with dot).
/// </remarks>
class DotStuffingReader
{
	/// <summary>
	/// The pushback buffer fills from its end. bufferPosition equal to its length means it is
	/// empty.
	/// </summary>
	int bufferPosition;
	readonly byte[] pushbackBuffer;

	internal readonly Stream Source;

	bool endOfStream;
	bool atLineStart = true; // the first line is a line too
	int peekedByte = -1;

	public bool IsEndOfStream
	{
		get { return endOfStream; }
	}

	readonly bool stuffDots;
	int lastTwoBytes;

	public bool MissingFinalLineBreak
	{
		// 0xd0a is CR followed by LF. lastTwoBytes is updated only when dot stuffing is on.
		get { return endOfStream && !(lastTwoBytes == 0xd0a); }
	}

	public DotStuffingReader(Stream source, bool stuff)
	{
		Source = source;
		pushbackBuffer = new byte[4096]; // 4 KB buffer
		bufferPosition = pushbackBuffer.Length;
		stuffDots = stuff;
	}

	public int Read(byte[] buffer, int offset, int count)
	{
		int total = 0;

		while (count > 0) {
			int pos = 0;
			if (bufferPosition < pushbackBuffer.Length) {
				// using previous content of buffer
				pos = Math.Min(pushbackBuffer.Length - bufferPosition, count);
				Array.Copy(pushbackBuffer, bufferPosition, buffer, offset, pos);
				bufferPosition += pos;
			}

			if (pos < count && peekedByte >= 0) {
				buffer[offset + pos] = (byte)peekedByte;
				peekedByte = -1;
				pos++;
			}

			if (pos < count) {
				// reading new data into buffer
				int read = Math.Min(count - pos, bufferPosition);
				read = Source.Read(buffer, offset + pos, read);
				if (pos == 0 && read == 0) // reading from stream but didn't return anything - this only means end of stream
				{
					endOfStream = true;
					return total;
				}
				pos += read;
			}

			if (stuffDots) { // for tracking \r\n.\r\n
				for (int i = 0; i < pos; i++) {
					switch (buffer[offset + i]) {
						case 10: // LF
							atLineStart = true;
							break;

						case 46: // dot
							if (atLineStart) {
								// beginning with '.' - we have to store it
								byte Value = buffer[offset + pos - 1]; // last byte

								// shift in buffer
								Array.Copy(buffer, offset + i, buffer, offset + i + 1, pos - i - 1);
								// Inserting the extra dot pushes the chunk's last byte out. That
								// byte is saved in front of the pushback data. For example,
								// "\n.ab" becomes "\n..a" with 'b' pushed back. The copied dot is
								// then seen with atLineStart false and is not stuffed again.
								bufferPosition--;
								pushbackBuffer[bufferPosition] = Value;
							}

							atLineStart = false;
							break;

						default:
							atLineStart = false;
							break;
					}
				}

				// Tracks the bytes as they go out, after stuffing: a byte pushed back is counted
				// when it is read again. For a chunk ending in "\r\n" this gives 0xd0a.
				if (pos > 1)
					lastTwoBytes = ((lastTwoBytes & 0xff) << 8) + buffer[offset + pos - 2];
				lastTwoBytes = ((lastTwoBytes & 0xff) << 8) + buffer[offset + pos - 1];
			}

			total += pos;
			offset += pos;
			count -= pos;
		}

		// Peeks one byte so IsEndOfStream turns true as soon as the source is exhausted and no
		// pushed-back byte waits. The peeked byte is returned by the next Read after the pushback
		// data and goes through dot stuffing; one still waiting is kept.
		if (peekedByte < 0)
			peekedByte = Source.ReadByte();
		if (peekedByte < 0 && bufferPosition == pushbackBuffer.Length)
			endOfStream = true; // if peeking in stream for another character fails -> mark end of stream

		return total;
	}
}

using System.Collections.Generic;
using Quatezo.Net.Mail;

/// <summary>
/// One server response as ImapList reads it: the literals that came with its text, handed over in
/// the order they were received.
/// </summary>
class ImapResponse
{
	private readonly Queue<byte[]> _literals = new Queue<byte[]>();

	public void AddLiteral(byte[] data)
	{
		_literals.Enqueue(data);
	}

	/// <summary>
	/// The next literal, which must have the length the text announced.
	/// </summary>
	public byte[] TakeLiteral(int length)
	{
		if (_literals.Count == 0 || _literals.Peek().Length != length)
		{
			throw new ImapException(ImapStrings.InvalidLiteral, MailClientExceptionStatus.ParsingError);
		}

		return _literals.Dequeue();
	}
}

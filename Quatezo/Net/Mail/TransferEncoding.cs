namespace Quatezo.Net.Mail
{
	/// <summary>
	/// A Content-Transfer-Encoding (RFC 2045 6). The numbers are part of ImapMessagePart.Id.
	/// </summary>
	public enum TransferEncoding
	{
		Binary = 0,
		SevenBit = 1,
		EightBit = 2,
		QuotedPrintable = 3,
		Base64 = 4,
		UUEncode = 5
	}
}

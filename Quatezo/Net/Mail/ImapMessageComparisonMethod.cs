namespace Quatezo.Net.Mail
{
	/// <summary>
	/// The key ImapMessageComparer sorts by.
	/// </summary>
	public enum ImapMessageComparisonMethod
	{
		SequenceNumber = 0,
		From = 1,
		OriginationDate = 2,
		ReceivedDate = 3,
		Subject = 4,
		To = 5
	}
}

namespace Quatezo.Net.Mail
{
	/// <summary>
	/// The key Pop3MessageComparer sorts by.
	/// </summary>
	public enum Pop3MessageComparisonMethod
	{
		SequenceNumber = 0,
		From = 1,
		OriginationDate = 2,
		Subject = 3,
		To = 4
	}
}

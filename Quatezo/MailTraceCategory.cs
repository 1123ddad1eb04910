/// <summary>
/// The category of a mail transport's trace line.
/// </summary>
internal enum MailTraceCategory
{
	Info = 0
}

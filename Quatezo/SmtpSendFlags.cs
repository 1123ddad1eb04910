/// <summary>
/// How an SMTP client sends (<see cref="Quatezo.Net.Mail.SmtpSendOptions"/>).
/// </summary>
[System.Flags]
internal enum SmtpSendFlags
{
	None = 0,
	/// <summary>AllowNullSender: an empty sender goes as MAIL FROM:&lt;&gt;.</summary>
	AllowNullSender = 1,
	/// <summary>SendWithNoBuffer.</summary>
	SendWithNoBuffer = 2
}

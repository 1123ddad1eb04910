/// <summary>
/// How an SMTP client sends (<see cref="Quatezo.Net.Mail.SmtpSendOptions"/>).
/// </summary>
[System.Flags]
internal enum SmtpSendFlags
{
	A = 0,
	/// <summary>AllowNullSender: an empty sender goes as MAIL FROM:&lt;&gt;.</summary>
	B = 1,
	/// <summary>SendWithNoBuffer.</summary>
	C = 2
}

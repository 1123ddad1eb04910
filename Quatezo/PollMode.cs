/// <summary>
/// What a poll waits for; the values are those of <see cref="System.Net.Sockets.SelectMode"/>.
/// </summary>
internal enum PollMode
{
	Read = 0,
	Write = 1,
	Error = 2
}

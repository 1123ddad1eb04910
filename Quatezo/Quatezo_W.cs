/// <summary>
/// What a poll waits for; the values are those of <see cref="System.Net.Sockets.SelectMode"/>.
/// </summary>
internal enum Quatezo_W
{
	Read = 0,
	Quatezo_D4B = Read,
	Quatezo_B0D = Read,
	Write = 1,
	Error = 2
}

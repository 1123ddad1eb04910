/// <summary>
/// Socket state: A not connected, B connected.
/// </summary>
internal enum SocketStatus
{
	A = 0,
	B = 1,
	Connected = B
}

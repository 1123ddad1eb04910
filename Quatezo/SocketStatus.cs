/// <summary>
/// Socket state: A not connected, B connected.
/// </summary>
internal enum SocketStatus
{
	NotConnected = 0,
	Connected = 1
}

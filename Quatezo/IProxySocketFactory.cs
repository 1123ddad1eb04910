/// <summary>
/// Makes the sockets a client connects with (a proxy decides which kind).
/// </summary>
internal interface IProxySocketFactory
{
	BaseSocket CreateClientSocket();

	BaseSocket CreateSocket();
}

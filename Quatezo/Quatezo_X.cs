/// <summary>
/// Makes the sockets a client connects with (a proxy decides which kind).
/// </summary>
internal interface Quatezo_X
{
	Quatezo_Y Quatezo_RNC();

	Quatezo_Y CreateSocket();
}

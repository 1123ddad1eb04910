using System.Net.Sockets;

/// <summary>
/// A direct connection: the socket that <see cref="Quatezo.Net.WebProxyEx"/> makes when no proxy is set. Its raw
/// <see cref="Socket"/> can be probed.
/// </summary>
internal class Quatezo_MA : Quatezo_Y
{
	public Quatezo_MA()
	{
	}

	internal Quatezo_MA(Socket connected)
		: base(connected)
	{
	}

	public Socket Quatezo_LPC
	{
		get { return socket; }
	}

	public int SendBufferSize { get { return socket.SendBufferSize; } set { socket.SendBufferSize = value; } }

	public int ReceiveBufferSize { get { return socket.ReceiveBufferSize; } set { socket.ReceiveBufferSize = value; } }
}

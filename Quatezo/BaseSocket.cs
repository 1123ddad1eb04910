using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

/// <summary>
/// A TCP socket over <see cref="Socket"/>, the base of the direct, TLS and proxy sockets. Each member carries the
/// names the mail transports and the FTP client call it by.
/// </summary>
internal class BaseSocket
{
	internal Socket socket;

	public BaseSocket()
	{
	}

	internal BaseSocket(Socket connected)
	{
		socket = connected;
	}

	/// <summary>Local end point.</summary>
	public virtual EndPoint LocalEndPoint
	{
		get { return socket == null ? null : socket.LocalEndPoint; }
	}

	/// <summary>Remote end point.</summary>
	public virtual EndPoint RemoteEndPoint
	{
		get { return socket == null ? null : socket.RemoteEndPoint; }
	}

	/// <summary>Bytes that can be read without blocking.</summary>
	public virtual int Available
	{
		get { return socket.Available; }
	}

	/// <summary>Starts connecting to a host name or address; an IPv4 address is preferred.</summary>
	public virtual IAsyncResult BeginConnect(string host, int port, AsyncCallback callback, object state)
	{
		IPAddress address;
		IPAddress[] addresses = IPAddress.TryParse(host, out address) ? new[] { address } : Dns.GetHostAddresses(host);
		address = Array.Find(addresses, a => a.AddressFamily == AddressFamily.InterNetwork) ?? addresses[0];
		return BeginConnect(new IPEndPoint(address, port), callback, state);
	}

	public virtual IAsyncResult BeginConnect(EndPoint endPoint, AsyncCallback callback, object state)
	{
		socket = new Socket(endPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
		return socket.BeginConnect(endPoint, callback, state);
	}

	public virtual void EndConnect(IAsyncResult asyncResult)
	{
		socket.EndConnect(asyncResult);
	}

	public virtual void Close()
	{
		if (socket != null)
			socket.Close();
	}

	/// <summary>Waits up to the given microseconds for the socket to become readable (or writable, or in error).</summary>
	public virtual bool Poll(int microSeconds, PollMode mode)
	{
		return socket.Poll(microSeconds, (SelectMode)mode);
	}

	public virtual int Receive(byte[] buffer, int offset, int count, SocketFlags flags)
	{
		return socket.Receive(buffer, offset, count, flags);
	}

	/// <summary>Sends what the socket takes at once and returns that count.</summary>
	public virtual int Send(byte[] buffer, int offset, int count, SocketFlags flags)
	{
		return socket.Send(buffer, offset, count, flags);
	}

	/// <summary>Sends the whole range.</summary>
	public void SendAll(byte[] buffer, int offset, int count, SocketFlags flags)
	{
		do
		{
			int sent = Send(buffer, offset, count, flags);
			offset += sent;
			count -= sent;
		} while (count > 0);
	}

	public void SendAll(byte[] buffer) { SendAll(buffer, 0, buffer.Length, SocketFlags.None); }

	public virtual void Shutdown(SocketShutdown how)
	{
		socket.Shutdown(how);
	}

	/// <summary>Connection state.</summary>
	public virtual SocketStatus GetState()
	{
		return socket != null && socket.Connected ? SocketStatus.Connected : SocketStatus.NotConnected;
	}

	/// <summary>
	/// Listens for one connection on the address of the given (control) connection, port chosen by the system;
	/// the completed result carries the end point to announce (EndAccept).
	/// </summary>
	public IAsyncResult BeginAccept(BaseSocket control, AsyncCallback callback, object state)
	{
		IPEndPoint local = (IPEndPoint)control.LocalEndPoint;
		socket = new Socket(local.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
		socket.Bind(new IPEndPoint(local.Address, 0));
		socket.Listen(1);
		return Task.FromResult(socket.LocalEndPoint);
	}

	public EndPoint EndAccept(IAsyncResult asyncResult) { return ((Task<EndPoint>)asyncResult).Result; }

	/// <summary>Waits for the peer to connect to the listening socket.</summary>
	public IAsyncResult BeginListenOneConnection(AsyncCallback callback, object state) { return socket.BeginAccept(callback, state); }

	/// <summary>The accepted connection.</summary>
	public BaseSocket EndListenOneConnection(IAsyncResult asyncResult) { return new TcpSocket(socket.EndAccept(asyncResult)); }

	/// <summary>The end point of an address given as text; null for a host name.</summary>
	public static IPEndPoint ParseEndPoint(string host, int port)
	{
		IPAddress address;
		return IPAddress.TryParse(host, out address) ? new IPEndPoint(address, port) : null;
	}
}

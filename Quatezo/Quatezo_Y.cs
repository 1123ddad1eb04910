using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

/// <summary>
/// A TCP socket over <see cref="Socket"/>, the base of the direct, TLS and proxy sockets. Each member carries the
/// names the mail transports and the FTP client call it by.
/// </summary>
internal class Quatezo_Y
{
	internal Socket socket;

	public Quatezo_Y()
	{
	}

	internal Quatezo_Y(Socket connected)
	{
		socket = connected;
	}

	/// <summary>Local end point.</summary>
	public virtual EndPoint Quatezo_XOC
	{
		get { return socket == null ? null : socket.LocalEndPoint; }
	}

	/// <summary>Remote end point.</summary>
	public virtual EndPoint Quatezo_YOC
	{
		get { return socket == null ? null : socket.RemoteEndPoint; }
	}

	public EndPoint Quatezo_LOC { get { return Quatezo_YOC; } }

	/// <summary>Bytes that can be read without blocking.</summary>
	public virtual int Quatezo_VOC
	{
		get { return socket.Available; }
	}

	/// <summary>Starts connecting to a host name or address; an IPv4 address is preferred.</summary>
	public virtual IAsyncResult Quatezo_ZNC(string host, int port, AsyncCallback callback, object state)
	{
		IPAddress address;
		IPAddress[] addresses = IPAddress.TryParse(host, out address) ? new[] { address } : Dns.GetHostAddresses(host);
		address = Array.Find(addresses, a => a.AddressFamily == AddressFamily.InterNetwork) ?? addresses[0];
		return Quatezo_ZNC(new IPEndPoint(address, port), callback, state);
	}

	public virtual IAsyncResult Quatezo_ZNC(EndPoint endPoint, AsyncCallback callback, object state)
	{
		socket = new Socket(endPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
		return socket.BeginConnect(endPoint, callback, state);
	}

	public virtual void Quatezo_AOC(IAsyncResult asyncResult)
	{
		socket.EndConnect(asyncResult);
	}

	public virtual void Quatezo_CMC()
	{
		if (socket != null)
			socket.Close();
	}

	public void Quatezo_QKC() { Quatezo_CMC(); }

	/// <summary>Waits up to the given microseconds for the socket to become readable (or writable, or in error).</summary>
	public virtual bool Quatezo_TNC(int microSeconds, Quatezo_W mode)
	{
		return socket.Poll(microSeconds, (SelectMode)mode);
	}

	public bool Quatezo_HNC(int microSeconds, Quatezo_W mode) { return Quatezo_TNC(microSeconds, mode); }

	public virtual int Quatezo_OOC(byte[] buffer, int offset, int count, SocketFlags flags)
	{
		return socket.Receive(buffer, offset, count, flags);
	}

	public int Quatezo_COC(byte[] buffer, int offset, int count, SocketFlags flags) { return Quatezo_OOC(buffer, offset, count, flags); }

	/// <summary>Sends what the socket takes at once and returns that count.</summary>
	public virtual int Quatezo_JOC(byte[] buffer, int offset, int count, SocketFlags flags)
	{
		return socket.Send(buffer, offset, count, flags);
	}

	/// <summary>Sends the whole range.</summary>
	public void Quatezo_XNC(byte[] buffer, int offset, int count, SocketFlags flags)
	{
		do
		{
			int sent = Quatezo_JOC(buffer, offset, count, flags);
			offset += sent;
			count -= sent;
		} while (count > 0);
	}

	public void Quatezo_XNC(byte[] buffer) { Quatezo_XNC(buffer, 0, buffer.Length, SocketFlags.None); }

	public virtual void Quatezo_FOC(SocketShutdown how)
	{
		socket.Shutdown(how);
	}

	/// <summary>Connection state.</summary>
	public virtual Quatezo_V Quatezo_GNC()
	{
		return socket != null && socket.Connected ? Quatezo_V.B : Quatezo_V.A;
	}

	/// <summary>
	/// Listens for one connection on the address of the given (control) connection, port chosen by the system;
	/// the completed result carries the end point to announce (EndAccept).
	/// </summary>
	public IAsyncResult BeginAccept(Quatezo_Y control, AsyncCallback callback, object state)
	{
		IPEndPoint local = (IPEndPoint)control.Quatezo_XOC;
		socket = new Socket(local.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
		socket.Bind(new IPEndPoint(local.Address, 0));
		socket.Listen(1);
		return Task.FromResult(socket.LocalEndPoint);
	}

	public EndPoint EndAccept(IAsyncResult asyncResult) { return ((Task<EndPoint>)asyncResult).Result; }

	/// <summary>Waits for the peer to connect to the listening socket.</summary>
	public IAsyncResult BeginListenOneConnection(AsyncCallback callback, object state) { return socket.BeginAccept(callback, state); }

	/// <summary>The accepted connection.</summary>
	public Quatezo_Y EndListenOneConnection(IAsyncResult asyncResult) { return new Quatezo_MA(socket.EndAccept(asyncResult)); }

	/// <summary>The end point of an address given as text; null for a host name.</summary>
	public static IPEndPoint ParseEndPoint(string host, int port)
	{
		IPAddress address;
		return IPAddress.TryParse(host, out address) ? new IPEndPoint(address, port) : null;
	}

	// The names the FTP control and data connections use.
	public EndPoint LocalEndPoint { get { return Quatezo_XOC; } }
	public EndPoint RemoteEndPoint { get { return Quatezo_YOC; } }
	public IAsyncResult BeginConnect(string host, int port, AsyncCallback callback, object state) { return Quatezo_ZNC(host, port, callback, state); }
	public IAsyncResult BeginConnect(EndPoint endPoint, AsyncCallback callback, object state) { return Quatezo_ZNC(endPoint, callback, state); }
	public void EndConnect(IAsyncResult asyncResult) { Quatezo_AOC(asyncResult); }
	public void Close() { Quatezo_CMC(); }
	public bool Poll(int microSeconds, Quatezo_W mode) { return Quatezo_TNC(microSeconds, mode); }
	public int Receive(byte[] buffer, int offset, int count, SocketFlags flags) { return Quatezo_OOC(buffer, offset, count, flags); }
	public void Send(byte[] buffer, int offset, int count, SocketFlags flags) { Quatezo_XNC(buffer, offset, count, flags); }
	public Quatezo_V GetState() { return Quatezo_GNC(); }
}

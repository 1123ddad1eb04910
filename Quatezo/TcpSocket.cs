/*
 * A socket that connects either directly or through a proxy. Without a proxy, every connect call
 * goes straight to BaseSocket. With one, BeginConnect saves the target host and port and connects
 * to the proxy instead. EndConnect then runs the handshake for the proxy type synchronously on the
 * same socket, so the caller gets a ready tunnel or a ProxySocketException. The handshakes share
 * Read, which waits for an exact byte count, WriteText for strings, and TextEncoding.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Quatezo.Net;

/// <summary>
/// A direct connection: the socket that <see cref="Quatezo.Net.WebProxyEx"/> makes when no proxy is set. Its raw
/// <see cref="Socket"/> can be probed. Made with a proxy, it connects to the proxy server and asks it for the
/// connection (SOCKS4, SOCKS4A, SOCKS5 or HTTP CONNECT) when the connect ends.
/// </summary>
internal class TcpSocket : BaseSocket
{
	readonly ProxyType proxyType;
	readonly WebProxyEx proxy;
	/// <summary>
	/// Set by the host overload of BeginConnect only when a proxy is used; the handshakes read it
	/// after EndConnect.
	/// </summary>
	string targetHost;
	int targetPort;

	public TcpSocket()
	{
	}

	internal TcpSocket(Socket connected)
		: base(connected)
	{
	}

	internal TcpSocket(ProxyType type, WebProxyEx proxy)
	{
		proxyType = type;
		this.proxy = proxy;
	}

	public Socket UnderlyingSocket
	{
		get { return socket; }
	}

	public int SendBufferSize { get { return socket.SendBufferSize; } set { socket.SendBufferSize = value; } }

	public int ReceiveBufferSize { get { return socket.ReceiveBufferSize; } set { socket.ReceiveBufferSize = value; } }

	public override IAsyncResult BeginConnect(string host, int port, AsyncCallback callback, object state)
	{
		if (proxy == null)
			return base.BeginConnect(host, port, callback, state);
		targetHost = host;
		targetPort = port;
		return base.BeginConnect(proxy.Host, proxy.Port, callback, state);
	}

	public override IAsyncResult BeginConnect(EndPoint endPoint, AsyncCallback callback, object state)
	{
		// A non-null targetHost means the host overload is already connecting to the proxy, so the
		// endpoint is passed on unchanged. Otherwise the endpoint is the target, and it goes
		// through the host overload to be saved and swapped for the proxy. Endpoint types other
		// than IPEndPoint fail the cast.
		if (proxy == null || targetHost != null)
			return base.BeginConnect(endPoint, callback, state);
		IPEndPoint target = (IPEndPoint)endPoint;
		return BeginConnect(target.Address.ToString(), target.Port, callback, state);
	}

	public override void EndConnect(IAsyncResult asyncResult)
	{
		base.EndConnect(asyncResult);
		if (proxy == null)
			return;
		// Socks4 handles both SOCKS4 and SOCKS4A; any other proxy type also goes there.
		if (proxyType == ProxyType.Socks5)
			Socks5();
		else if (proxyType == ProxyType.HttpConnect)
			HttpConnect();
		else
			Socks4();
	}

	// SOCKS4 sends an IPv4 address; SOCKS4A leaves a host name to the proxy (address 0.0.0.1, the name after the user).
	void Socks4()
	{
		IPAddress address;
		// The name is left to the proxy only when the host is not a literal address and the type
		// is SOCKS4A. Otherwise DNS supplies the first IPv4 address; a name that resolves only to
		// IPv6 gives null and throws.
		bool byName = !IPAddress.TryParse(targetHost, out address) && proxyType == ProxyType.Socks4A;
		if (address == null && !byName)
			address = Array.Find(Dns.GetHostAddresses(targetHost), a => a.AddressFamily == AddressFamily.InterNetwork);
		if (!byName && (address == null || address.AddressFamily != AddressFamily.InterNetwork))
			throw new ProxySocketException(string.Format("A SOCKS4 proxy cannot connect to '{0}': it takes IPv4 addresses only.", targetHost));
		var request = new MemoryStream();
		// Version 4, command 1 (connect), then the port big-endian, e.g. 443 gives 01 BB.
		request.Write(new byte[] { 4, 1, (byte)(targetPort >> 8), (byte)targetPort }, 0, 4);
		request.Write(byName ? new byte[] { 0, 0, 0, 1 } : address.GetAddressBytes(), 0, 4);
		// The user ID field ends with a zero byte and is empty without credentials.
		WriteText(request, proxy.Credentials == null ? null : proxy.Credentials.UserName, 0);
		if (byName)
			WriteText(request, targetHost, 0);
		SendAll(request.ToArray());
		// The reply is always 8 bytes; code 90 means the request was granted.
		byte[] reply = Read(8);
		if (reply[1] != 90)
			throw new ProxySocketException(string.Format("The SOCKS4 proxy refused the connection to {0}:{1} (code {2}).", targetHost, targetPort, reply[1]));
	}

	// SOCKS5 (RFC 1928), with the user name and password (RFC 1929) where credentials are given.
	void Socks5()
	{
		NetworkCredential credentials = proxy.Credentials;
		bool login = credentials != null && !string.IsNullOrEmpty(credentials.UserName);
		// Greeting: version 5, the number of methods, then 00 (no authentication), plus 02 (user
		// name and password) when a user name is given.
		SendAll(login ? new byte[] { 5, 2, 0, 2 } : new byte[] { 5, 1, 0 });
		byte method = Read(2)[1];
		if (method == 2 && login)
		{
			var request = new MemoryStream();
			// Subnegotiation version 1, then the user name and password, each led by a one-byte
			// length.
			request.WriteByte(1);
			WriteText(request, credentials.UserName, -1);
			WriteText(request, credentials.Password, -1);
			SendAll(request.ToArray());
			if (Read(2)[1] != 0)
				throw new ProxySocketException("The SOCKS5 proxy refused the user name or password.");
		}
		else if (method != 0)
		{
			throw new ProxySocketException("The SOCKS5 proxy accepts none of the authentication methods offered.");
		}

		var connect = new MemoryStream();
		connect.Write(new byte[] { 5, 1, 0 }, 0, 3);
		IPAddress address;
		// Address type 4 is IPv6 (16 bytes), 1 is IPv4 (4 bytes) and 3 is a domain name led by its
		// length.
		if (IPAddress.TryParse(targetHost, out address))
		{
			connect.WriteByte((byte)(address.AddressFamily == AddressFamily.InterNetworkV6 ? 4 : 1));
			byte[] bytes = address.GetAddressBytes();
			connect.Write(bytes, 0, bytes.Length);
		}
		else
		{
			connect.WriteByte(3);
			WriteText(connect, targetHost, -1);
		}
		connect.Write(new byte[] { (byte)(targetPort >> 8), (byte)targetPort }, 0, 2);
		SendAll(connect.ToArray());
		// Version, reply code, reserved byte and address type; reply code 0 means success.
		byte[] reply = Read(4);
		if (reply[1] != 0)
			throw new ProxySocketException(string.Format("The SOCKS5 proxy refused the connection to {0}:{1} (code {2}).", targetHost, targetPort, reply[1]));
		// the address the proxy bound, and its port
		Read(reply[3] == 1 ? 6 : reply[3] == 4 ? 18 : Read(1)[0] + 2);
	}

	// HTTP CONNECT, with Basic credentials where given.
	void HttpConnect()
	{
		// IPv6 literals contain ':' and are put in brackets, e.g. ::1 on port 8080 gives
		// [::1]:8080.
		string target = (targetHost.IndexOf(':') >= 0 ? "[" + targetHost + "]" : targetHost) + ":" + targetPort;
		var request = new StringBuilder("CONNECT " + target + " HTTP/1.1\r\nHost: " + target + "\r\n");
		NetworkCredential credentials = proxy.Credentials;
		// A header is sent only for Basic and only when a user name is set; other methods send
		// none.
		if (credentials != null && !string.IsNullOrEmpty(credentials.UserName) && proxy.AuthenticationMethod == ProxyHttpConnectAuthMethod.Basic)
			request.Append("Proxy-Authorization: Basic " + Convert.ToBase64String(TextEncoding.GetBytes(credentials.UserName + ":" + credentials.Password)) + "\r\n");
		SendAll(TextEncoding.GetBytes(request.Append("\r\n").ToString()));

		var head = new StringBuilder();
		// Reads one byte at a time up to the blank line that ends the headers, so no byte after
		// the response head is taken from the socket; each byte is cast straight to a char.
		while (head.Length < 4 || head.ToString(head.Length - 4, 4) != "\r\n\r\n")
			head.Append((char)Read(1)[0]);
		// The status line is the text before the first CR, e.g. "HTTP/1.1 200 Connection
		// established" splits so that parts[1] is "200".
		string status = head.ToString(0, head.ToString().IndexOf('\r'));
		string[] parts = status.Split(' ');
		if (parts.Length < 2 || parts[1] != "200")
			throw new ProxySocketException(string.Format("The HTTP proxy refused the connection to {0}: {1}", target, status));
	}

	Encoding TextEncoding
	{
		// The proxy's encoding, or ASCII when it has none.
		get { return proxy.Encoding ?? Encoding.ASCII; }
	}

	// A text field: ended by the given byte, or (-1) led by its length.
	void WriteText(MemoryStream stream, string text, int end)
	{
		// Null is written as an empty field. With end -1 the one-byte length comes first;
		// otherwise the end byte follows, e.g. "bob" with end 0 gives 62 6F 62 00 in ASCII.
		byte[] bytes = TextEncoding.GetBytes(text ?? "");
		if (end < 0)
			stream.WriteByte((byte)bytes.Length);
		stream.Write(bytes, 0, bytes.Length);
		if (end >= 0)
			stream.WriteByte((byte)end);
	}

	/// <summary>
	/// Loops because Receive may return fewer bytes than asked; it blocks until exactly count bytes
	/// arrive. A zero return means the proxy closed the connection and throws.
	/// </summary>
	byte[] Read(int count)
	{
		byte[] buffer = new byte[count];
		for (int done = 0; done < count; )
		{
			int read = socket.Receive(buffer, done, count - done, SocketFlags.None);
			if (read == 0)
				throw new ProxySocketException("The proxy server closed the connection.");
			done += read;
		}
		return buffer;
	}
}

using System;
using System.Net;
using System.Text;

namespace Quatezo.Net
{
	/// <summary>
	/// Makes the sockets a client connects with: through a SOCKS4, SOCKS4A, SOCKS5 or HTTP CONNECT proxy server, or,
	/// with none set, a direct connection.
	/// </summary>
	public class WebProxyEx : IProxySocketFactory
	{
		readonly ProxyType type;

		public WebProxyEx()
		{
		}

		public WebProxyEx(ProxyType type, ProxyHttpConnectAuthMethod authenticationMethod, string host, int port, NetworkCredential credentials)
		{
			this.type = type;
			AuthenticationMethod = authenticationMethod;
			Host = host;
			Port = port;
			Credentials = credentials;
		}

		public ProxyHttpConnectAuthMethod AuthenticationMethod { get; set; }

		public string Host { get; set; }

		public int Port { get; set; }

		public NetworkCredential Credentials { get; set; }

		/// <summary>Encoding of the proxy's text protocol.</summary>
		public Encoding Encoding { get; set; }

		/// <summary>Makes the socket to the proxy server (or the direct socket); null for a plain socket.</summary>
		public WebProxyEx SocketFactory { get; set; }

		BaseSocket IProxySocketFactory.CreateClientSocket()
		{
			if (type != ProxyType.None)
				return new TcpSocket(type, this);
			return SocketFactory != null ? ((IProxySocketFactory)SocketFactory).CreateClientSocket() : new TcpSocket();
		}

		BaseSocket IProxySocketFactory.CreateSocket() { return ((IProxySocketFactory)this).CreateClientSocket(); }

		/// <summary>A socket through the FTP session's proxy settings.</summary>
		internal BaseSocket CreateSocket(FtpProxy proxy)
		{
			return proxy.CreateSocket(this);
		}
	}
}

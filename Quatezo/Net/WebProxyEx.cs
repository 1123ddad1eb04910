using System;
using System.Net;
using System.Text;

namespace Quatezo.Net
{
	/// <summary>
	/// Makes the sockets a client connects with: through a SOCKS4, SOCKS4A, SOCKS5 or HTTP CONNECT proxy server, or,
	/// with none set, a direct connection.
	/// </summary>
	public class WebProxyEx : Quatezo_X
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

		Quatezo_Y Quatezo_X.Quatezo_RNC()
		{
			if (type != ProxyType.None)
				return new Quatezo_MA(type, this);
			return SocketFactory != null ? ((Quatezo_X)SocketFactory).Quatezo_RNC() : new Quatezo_MA();
		}

		Quatezo_Y Quatezo_X.CreateSocket() { return ((Quatezo_X)this).Quatezo_RNC(); }

		/// <summary>A socket through the FTP session's proxy settings.</summary>
		internal Quatezo_Y CreateSocket(FtpProxy proxy)
		{
			return proxy.CreateSocket(this);
		}
	}
}

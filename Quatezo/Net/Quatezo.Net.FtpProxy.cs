using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Security;
using System.Text;

namespace Quatezo.Net
{
	using ProxyKind = ProxyType;

	/// <summary>
	/// An FTP proxy used to establish connections through TCP proxies. Seven proxies are supported: OPEN, SITE,
	/// USER, HTTP CONNECT, SOCKS4, SOCKS4A and SOCKS5.
	/// </summary>
	[Serializable()]
	public class FtpProxy : IWebProxy, ISerializable
	{
		/// <summary>
		/// Gets a string that represents the proxy.
		/// </summary>
		/// <returns>Returns a string that represents the proxy.</returns>
		public override string ToString()
		{
			string type;

			// FTP-style proxies (OPEN, SITE, USER) and None keep the real type; unknown values
			// fall to "UNKNOWN" and still print the server and port.
			switch (m_proxyType)
			{
				case FtpProxyType.Open:
					type = "FTP OPEN";
					break;
				case FtpProxyType.Site:
					type = "FTP SITE";
					break;
				case FtpProxyType.User:
					type = "FTP USER";
					break;
				case FtpProxyType.None:
					// No proxy in use, so the server and port would mean nothing and are left out.
					return "none";
				case FtpProxyType.HttpConnect:
					type = "HTTP CONNECT";
					break;
				case FtpProxyType.Socks4:
					type = "SOCKS4";
					break;
				case FtpProxyType.Socks4A:
					type = "SOCKS4A";
					break;
				case FtpProxyType.Socks5:
					type = "SOCKS5";
					break;
				default:
					type = "UNKNOWN";
					break;
			}

			return String.Format("{0} {1}:{2}", type, m_server, m_port);
		}

		private NetworkCredential m_credentials = null;

		private FtpProxyType m_proxyType;
		private FtpProxyHttpConnectAuthMethod m_authenticationMethod;

		private string m_server = null;
		private int m_port = 21;

		/// <summary>
		/// Kept readonly outside deserialization so that bypass settings and the computed proxy
		/// address always live in this one object.
		/// </summary>
		private readonly WebProxy m_proxy = new WebProxy();
		private Encoding m_encoding = Encoding.Default;

		/// <summary>
		/// Initializes a new instance of the <see cref="FtpProxy"/> class.
		/// </summary>
		/// <param name="info"><see cref="SerializationInfo"/> instance.</param>
		/// <param name="context"><see cref="StreamingContext"/> instance.</param>
		public FtpProxy(SerializationInfo info, StreamingContext context)
		{
			// A null user name is the marker written by GetObjectData when there were no
			// credentials; only then are password and domain absent.
			string username = info.GetString("userName");

			if (username != null)
			{
				m_credentials = new NetworkCredential(username, info.GetString("password"), info.GetString("domain"));
			}

			// Values are read back without the range checks the property setters apply, so a
			// stream holding an undefined type or port is accepted as is.
			m_proxyType = (FtpProxyType)info.GetValue("type", typeof(FtpProxyType));
			m_authenticationMethod = (FtpProxyHttpConnectAuthMethod)info.GetValue("authentication", typeof(FtpProxyHttpConnectAuthMethod));

			m_server = info.GetString("host");
			m_port = info.GetInt32("port");
			// Replaces the field initializer's WebProxy, bringing back the bypass list and the
			// bypass-on-local flag.
			m_proxy = (WebProxy)info.GetValue("proxy", typeof(WebProxy));
		}

		/// <summary>
		/// This member overrides <see cref="M:ISerializable.GetObjectData"/>.
		/// </summary>
		/// <param name="info"><see cref="SerializationInfo"/> instance.</param>
		/// <param name="context"><see cref="StreamingContext"/> instance.</param>
		[SecurityCritical]
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			if (m_credentials != null)
			{
				info.AddValue("userName", m_credentials.UserName);
				info.AddValue("password", m_credentials.Password);
				info.AddValue("domain", m_credentials.Domain);
			}
			else
			{
				// Written explicitly so the deserializing constructor always finds the "userName"
				// key and can tell "no credentials" from a missing entry.
				info.AddValue("userName", null);
			}

			info.AddValue("type", m_proxyType);
			info.AddValue("authentication", m_authenticationMethod);

			info.AddValue("host", m_server);
			info.AddValue("port", m_port);
			info.AddValue("proxy", m_proxy);
		}

		internal FtpProxy CloneInternal()
		{
			// Encoding is not copied, so a clone always starts with Encoding.Default.
			FtpProxy clone = new FtpProxy();

			clone.ProxyType = ProxyType;
			clone.AuthenticationMethod = AuthenticationMethod;
			clone.Server = Server;
			clone.Port = Port;
			clone.BypassProxyOnLocal = BypassProxyOnLocal;
			// The same array instance as this proxy's bypass list is handed to the clone's setter.
			clone.BypassList = BypassList;
			// The same NetworkCredential instance is shared, so changing UserName on either proxy
			// changes both.
			clone.Credentials = Credentials;

			return clone;
		}

		/// <summary>
		/// Proxy server. It can either be a domain name or an IP address.
		/// </summary>
		public string Server
		{
			get { return m_server; }
			set { m_server = value; }
		}

		/// <summary>
		/// Proxy port.
		/// </summary>
		public int Port
		{
			get { return m_port; }
			set
			{
				// Only TCP ports 1 to 65535 are allowed; zero is rejected as well.
				if (value < 1 || value > 65535)
				{
					throw new ArgumentOutOfRangeException("value", value, "Argument is out of range of valid values.");
				}
				m_port = value;
			}
		}

		/// <summary>
		/// Proxy server type.
		/// </summary>

		public FtpProxyType ProxyType
		{
			get { return m_proxyType; }
			set
			{
				// Casting an arbitrary integer to the enum would otherwise pass, so undefined
				// values are rejected here.
				if (!Enum.IsDefined(typeof(FtpProxyType), value))
				{
					throw new ArgumentOutOfRangeException("value", value, "Argument is out of range of valid values.");
				}
				m_proxyType = value;
			}
		}

		/// <summary>
		/// Get/set the HTTP Proxy Authentication method. Only used for <see cref="F:FtpProxyType.HttpConnect"/> type.
		/// </summary>
		public FtpProxyHttpConnectAuthMethod AuthenticationMethod
		{
			get { return m_authenticationMethod; }
			set
			{
				if (!Enum.IsDefined(typeof(FtpProxyHttpConnectAuthMethod), value))
				{
					throw new ArgumentOutOfRangeException("value", value, "Argument is out of range of valid values.");
				}
				m_authenticationMethod = value;
			}
		}

		/// <summary>
		/// Gets or sets the proxy authentication credentials.
		/// </summary>
		public ICredentials Credentials
		{
			get { return m_credentials; }
			set
			{
				// Only NetworkCredential can be stored, because user name, password and domain are
				// read from it directly and serialized field by field.
				if (value != null && !(value is NetworkCredential))
				{
					throw new NotSupportedException("Unsupported credential type.");
				}

				m_credentials = (NetworkCredential)value;
			}
		}

		/// <summary>
		/// User name used for authentication.
		/// </summary>
		public string UserName
		{
			get { return (m_credentials == null) ? null : m_credentials.UserName; }
			set
			{
				// Setting any single part creates an empty credential first, so after this
				// Credentials is never null.
				if (m_credentials == null) m_credentials = new NetworkCredential();
				m_credentials.UserName = value;
			}
		}

		/// <summary>
		/// Password used for authentication.
		/// </summary>
		public string Password
		{
			get { return (m_credentials == null) ? null : m_credentials.Password; }
			set
			{
				if (m_credentials == null) m_credentials = new NetworkCredential();
				m_credentials.Password = value;
			}
		}

		/// <summary>
		/// Domain used for authentication.
		/// </summary>
		public string Domain
		{
			get { return (m_credentials == null) ? null : m_credentials.Domain; }
			set
			{
				if (m_credentials == null) m_credentials = new NetworkCredential();
				m_credentials.Domain = value;
			}
		}

		/// <summary>
		/// Rebuilds the WebProxy address from the current type, server and port; it runs on every
		/// bypass check, so changes to those properties take effect without any other call.
		/// </summary>
		private void RefreshProxy()
		{
			string scheme;
			IPEndPoint ipEndPoint;

			switch (m_proxyType)
			{
				case FtpProxyType.Socks4:
					scheme = "socks4";
					break;
				case FtpProxyType.Socks4A:
					scheme = "socks4a";
					break;
				case FtpProxyType.Socks5:
					scheme = "socks5";
					break;
				case FtpProxyType.HttpConnect:
					scheme = "http";
					break;
				case FtpProxyType.None:
					m_proxy.Address = null;
					return;
				// Open, Site and User proxies all map to the "ftp" scheme.
				default:
					scheme = "ftp";
					break;
			}

			ipEndPoint = TcpSocket.ParseEndPoint(m_server, m_port);

			// An IPv6 literal must be wrapped in brackets, or its colons would be taken as the
			// port separator by Uri; a host name (null end point) or IPv4 address goes in as is.
			if (ipEndPoint == null || ipEndPoint.AddressFamily == AddressFamily.InterNetwork)
			{
				m_proxy.Address = new Uri(scheme + "://" + m_server + ":" + m_port);
			}
			else
			{
				m_proxy.Address = new Uri(scheme + "://[" + m_server + "]:" + m_port);
			}
		}

		#region IWebProxy methods

		/// <summary>
		/// Returns the URI of a proxy.
		/// </summary>
		/// <param name="destination">A <see cref="T:System.Uri"/> that specifies the requested Internet resource.</param>
		/// <returns>A <see cref="T:System.Uri"/> instance that contains the URI of the proxy used to contact destination.</returns>
		public Uri GetProxy(Uri destination)
		{
			if (destination == null)
			{
				throw new ArgumentNullException("destination");
			}

			// IsBypassed refreshes the proxy address first, so the address returned below always
			// matches the current settings.
			if (IsBypassed(destination))
			{
				// When bypassed, the destination itself is returned, following the IWebProxy
				// convention for a direct connection.
				return destination;
			}

			return m_proxy.Address;
		}

		/// <summary>
		/// Indicates that the proxy should not be used for the specified host.
		/// </summary>
		/// <param name="host"></param>
		/// <returns>true if the proxy server should not be used for host; otherwise, false.</returns>
		public bool IsBypassed(Uri host)
		{
			if (host == null)
			{
				throw new ArgumentNullException("host");
			}

			RefreshProxy();

			// With proxy type None there is no address, so every host is bypassed.
			if (m_proxy.Address == null)
			{
				return true;
			}
			else if (m_proxy.Address.IsLoopback && host.IsLoopback)
			{
				return m_proxy.BypassProxyOnLocal;
			}
			else
			{
				return m_proxy.IsBypassed(host);
			}
		}

		/// <summary>
		/// Indicates that the proxy should not be used for the specified host.
		/// </summary>
		/// <param name="hostName"></param>
		/// <param name="port"></param>
		/// <returns>true if the proxy server should not be used for hostName; otherwise, false.</returns>
		public bool IsBypassed(string hostName, int port)
		{
			Uri uri;
			// Builds an ftp URI for the host using the same IPv6 bracket rule as RefreshProxy,
			// then defers to the Uri overload.
			IPEndPoint ipEndPoint = TcpSocket.ParseEndPoint(hostName, port);

			if (ipEndPoint == null || ipEndPoint.AddressFamily == AddressFamily.InterNetwork)
			{
				uri = new Uri("ftp://" + hostName + ":" + port);
			}
			else
			{
				uri = new Uri("ftp://[" + hostName + "]:" + port);
			}

			return IsBypassed(uri);
		}

		/// <summary>
		/// Gets or sets a value indicating whether to bypass the proxy server for local addresses.
		/// </summary>
		public bool BypassProxyOnLocal
		{
			get { return m_proxy.BypassProxyOnLocal; }
			set { m_proxy.BypassProxyOnLocal = value; }
		}

		/// <summary>
		/// Gets the array of URIs stored in the bypass list.
		/// </summary>
		public ArrayList BypassArrayList
		{
			get { return m_proxy.BypassArrayList; }
		}

		/// <summary>
		/// Gets or sets a list of addresses that do not use the proxy server.
		/// </summary>
		public string[] BypassList
		{
			get { return m_proxy.BypassList; }
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("value");
				}

				// A null list is rejected above, so the getter never hands back a list that this
				// setter set to null.
				m_proxy.BypassList = value;
			}
		}

		/// <summary>
		/// Gets or sets the encoding of the commands sent to the server.
		/// </summary>
		public Encoding Encoding
		{
			get { return m_encoding; }
			set { m_encoding = value; }
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="FtpProxy"/> class.
		/// </summary>
		public FtpProxy()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FtpProxy"/> class. No authentication.
		/// </summary>
		/// <param name="proxyType"></param>
		/// <param name="host"></param>
		/// <param name="port"></param>
		public FtpProxy(FtpProxyType proxyType, string host, int port)
		{
			ProxyType = proxyType;
			Server = host;
			Port = port;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FtpProxy"/> class.
		/// </summary>
		/// <param name="proxyType"></param>
		/// <param name="host"></param>
		/// <param name="port"></param>
		/// <param name="username"></param>
		public FtpProxy(FtpProxyType proxyType, string host, int port, string username)
		{
			ProxyType = proxyType;
			Server = host;
			Port = port;
			// A user name with an empty password, as used by the FTP-style proxies that need only
			// a login name.
			Credentials = new NetworkCredential(username, "");
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FtpProxy"/> class.
		/// </summary>
		/// <param name="proxyType"></param>
		/// <param name="host"></param>
		/// <param name="port"></param>
		/// <param name="credentials"></param>
		public FtpProxy(FtpProxyType proxyType, string host, int port, NetworkCredential credentials)
		{
			ProxyType = proxyType;
			Server = host;
			Port = port;
			Credentials = credentials;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FtpProxy"/> class.
		/// </summary>
		/// <param name="proxyType"></param>
		/// <param name="host"></param>
		/// <param name="port"></param>
		/// <param name="bypassOnLocal"></param>
		/// <param name="credentials"></param>
		public FtpProxy(FtpProxyType proxyType, string host, int port, bool bypassOnLocal, NetworkCredential credentials)
		{
			ProxyType = proxyType;
			Server = host;
			Port = port;
			BypassProxyOnLocal = bypassOnLocal;
			Credentials = credentials;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FtpProxy"/> class.
		/// </summary>
		/// <param name="proxyType"></param>
		/// <param name="authenticationMethod"></param>
		/// <param name="host"></param>
		/// <param name="port"></param>
		/// <param name="bypassOnLocal"></param>
		/// <param name="credentials"></param>
		public FtpProxy(FtpProxyType proxyType, FtpProxyHttpConnectAuthMethod authenticationMethod, string host, int port, bool bypassOnLocal, NetworkCredential credentials)
		{
			ProxyType = proxyType;
			AuthenticationMethod = authenticationMethod;
			Server = host;
			Port = port;
			BypassProxyOnLocal = bypassOnLocal;
			Credentials = credentials;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FtpProxy"/> class.
		/// </summary>
		/// <param name="proxyType"></param>
		/// <param name="host"></param>
		/// <param name="port"></param>
		/// <param name="bypassOnLocal"></param>
		/// <param name="bypassList"></param>
		/// <param name="credentials"></param>
		public FtpProxy(FtpProxyType proxyType, string host, int port, bool bypassOnLocal, string[] bypassList, NetworkCredential credentials)
		{
			ProxyType = proxyType;
			Server = host;
			Port = port;
			BypassProxyOnLocal = bypassOnLocal;
			BypassList = bypassList;
			Credentials = credentials;
		}

		#endregion

		/// <summary>
		/// Builds the control or data socket through a WebProxyEx; FTP-style proxy types map to no
		/// socket-level proxy, since for them the proxy is addressed through FTP commands rather
		/// than at the socket.
		/// </summary>
		internal BaseSocket Core(WebProxyEx socketFactory) { return CreateSocket(socketFactory); }

		internal BaseSocket Core() { return CreateSocket(null); }

		internal BaseSocket CreateSocket(WebProxyEx socketFactory)
		{
			ProxyKind type;

			switch (m_proxyType)
			{
				case FtpProxyType.Socks4:
					type = ProxyKind.Socks4;
					break;
				case FtpProxyType.Socks4A:
					type = ProxyKind.Socks4A;
					break;
				case FtpProxyType.Socks5:
					type = ProxyKind.Socks5;
					break;
				case FtpProxyType.HttpConnect:
					type = ProxyKind.HttpConnect;
					break;
				default:
					type = ProxyKind.None;
					break;
			}

			string username = null;
			string password = null;
			string domain = null;

			// Credentials are passed to the socket proxy only when a socket-level proxy is in use;
			// otherwise empty ones are sent.
			if (type != ProxyKind.None && m_credentials != null)
			{
				username = m_credentials.UserName;
				password = m_credentials.Password;
				domain = m_credentials.Domain;
			}

			// Only NTLM is passed through; every other method falls back to Basic.
			ProxyHttpConnectAuthMethod authMethodEx = m_authenticationMethod == FtpProxyHttpConnectAuthMethod.Ntlm ? ProxyHttpConnectAuthMethod.Ntlm : ProxyHttpConnectAuthMethod.Basic;
			WebProxyEx p = new WebProxyEx(type, authMethodEx, m_server, m_port, new NetworkCredential(username, password, domain));
			p.SocketFactory = socketFactory;
			p.Encoding = m_encoding;

			IProxySocketFactory factory = p;
			return factory.CreateSocket();
		}
	}
}

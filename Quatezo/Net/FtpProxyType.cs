namespace Quatezo.Net {
	/// <summary>
	/// Values are fixed numbers from 0 to 7. Site, User and Open send the target through FTP
	/// commands rather than through a socket-level proxy.
	/// </summary>
	public enum FtpProxyType {
		/// <summary>
		/// Specifies directly connection without using a proxy.
		/// </summary>
		None = 0,
		/// <summary>
		/// Specifies a SOCKSv4 proxy.
		/// </summary>
		Socks4 = 1,
		/// <summary>
		/// Specifies a SOCKSv4A proxy.
		/// </summary>
		Socks4A = 2,
		/// <summary>
		/// Specifies a SOCKSv5 proxy.
		/// </summary>
		Socks5 = 3,
		/// <summary>
		/// Specifies a HTTP / HTTPS (HttpConnect) proxy.
		/// </summary>
		HttpConnect = 4,
		/// <summary>
		/// Specifies a SITE command passing proxy.
		/// </summary>
		Site = 5,
		/// <summary>
		/// Specifies a USER command passing proxy.
		/// </summary>
		User = 6,
		/// <summary>
		/// Specifies a OPEN command passing proxy.
		/// </summary>
		Open = 7
	}
}

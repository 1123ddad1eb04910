namespace Quatezo.Net
{
	/// <summary>
	/// Kind of proxy server a <see cref="WebProxyEx"/> connects through.
	/// </summary>
	public enum ProxyType
	{
		None,
		Socks4,
		Socks4A,
		Socks5,
		HttpConnect
	}
}

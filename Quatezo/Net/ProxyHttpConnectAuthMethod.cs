namespace Quatezo.Net
{
	/// <summary>
	/// How a <see cref="WebProxyEx"/> authenticates to an HTTP CONNECT proxy.
	/// </summary>
	public enum ProxyHttpConnectAuthMethod
	{
		Basic,
		Ntlm
	}
}

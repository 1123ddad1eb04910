namespace Quatezo.NetworkSecure
{
	/// <summary>
	/// Which FTP connection a TLS trace event comes from: A the control connection, B a data connection.
	/// </summary>
	internal enum NetworkSecureTunnelMode
	{
		ControlConnection = 0,
		DataConnection = 1
	}
}

namespace Quatezo.Net
{
	/// <summary>
	/// Who opens the data connections: the client (passive, PASV/EPSV) or the server (active, PORT/EPRT).
	/// </summary>
	public enum FtpMode
	{
		Passive = 0,
		Default = Passive,
		Active = 1
	}
}

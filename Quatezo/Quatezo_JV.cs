using Quatezo.Net;

/// <summary>
/// Result of an upload: the final reply and the number of bytes sent (-1 when skipped).
/// </summary>
internal struct Quatezo_JV
{
	public FtpResponse Quatezo_NWI;
	public long Quatezo_S2C;
}

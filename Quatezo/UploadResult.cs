using Quatezo.Net;

/// <summary>
/// Result of an upload: the final reply and the number of bytes sent (-1 when skipped).
/// </summary>
internal struct UploadResult
{
	public FtpResponse Response;
	public long BytesTransferred;
}

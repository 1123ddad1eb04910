/// <summary>
/// Handles the TLS trace of an FTP session's control and data connections.
/// </summary>
internal delegate void Quatezo_NV(object sender, Quatezo.Net.FtpTraceStreamEventArgs e);

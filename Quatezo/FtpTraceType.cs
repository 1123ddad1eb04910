/// <summary>
/// Kinds of trace entry: information, a sent command, or a server response.
/// </summary>
internal enum FtpTraceType {
    Info = 0,
    Command = 1,
    Response = 2
}

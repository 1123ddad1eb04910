/// <summary>
/// Handles the Debug event of a TLS socket.
/// </summary>
internal delegate void SocketDebugEventHandler(object sender, SocketDebugEventArgs e);

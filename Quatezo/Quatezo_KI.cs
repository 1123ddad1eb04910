/// <summary>
/// Handles the Debug event of a TLS socket.
/// </summary>
internal delegate void Quatezo_KI(object sender, Quatezo_FI e);

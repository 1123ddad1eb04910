namespace Quatezo.Net {
	/// <summary>
	/// Handler for the event raised when a command is sent or a response is received.
	/// </summary>
	public delegate void CommandResponseEventHandler(object sender, CommandResponseEventArgs e);
}

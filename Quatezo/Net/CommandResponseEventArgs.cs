using System;

namespace Quatezo.Net {
	/// <summary>
	/// Event data of a command sent to the server, or of a response received from it; the other
	/// of the two is null.
	/// </summary>
	public class CommandResponseEventArgs : EventArgs {
		private readonly string _command;
		private readonly string _response;

		public CommandResponseEventArgs(string command, string response) {
			_command = command;
			_response = response;
		}

		public string Command {
			get { return _command; }
		}

		public string Response {
			get { return _response; }
		}
	}
}

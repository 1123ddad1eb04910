using System;
using System.Net.Sockets;
using System.Runtime.Serialization;

namespace Quatezo.Net
{
	/// <summary>
	/// The error of a connection through a proxy server.
	/// </summary>
	[Serializable]
	public class ProxySocketException : Exception
	{
		public ProxySocketException(string message)
			: base(message)
		{
		}

		public ProxySocketException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		protected ProxySocketException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// The message of a socket error, with its error code.
		/// </summary>
		public static string GetSocketExceptionMessage(SocketException exception)
		{
			return string.Format("{0} (socket error {1}).", exception.Message.TrimEnd('.'), exception.ErrorCode);
		}
	}
}

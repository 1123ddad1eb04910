/*
 * Wraps an existing socket debug event in a new event object that copies its tunnel type, trace
 * format and direction, adds a tunnel mode, and can carry a byte buffer as payload.
 */
using System;
using Quatezo.NetworkSecure;

#pragma warning disable 1591

namespace Quatezo.Net
{
	[Serializable]
	internal class FtpTraceStreamEventArgs : SocketDebugEventArgs
	{
		private readonly NetworkSecureTunnelMode _tunnelMode;

		public NetworkSecureTunnelMode TunnelMode
		{
			get { return _tunnelMode; }
		}

		/// <summary>
		/// Builds the event without a payload. Only the three header values are taken from
		/// binaryInfo.
		/// </summary>
		public FtpTraceStreamEventArgs(NetworkSecureTunnelMode tunnelMode, SocketDebugEventArgs binaryInfo)
			: base(binaryInfo.TunnelType, binaryInfo.TraceFormat, binaryInfo.TraceDirection)
		{
			_tunnelMode = tunnelMode;
		}

		/// <summary>
		/// The whole buffer, from 0 to its length, is passed as the trace payload.
		/// </summary>
		internal FtpTraceStreamEventArgs(NetworkSecureTunnelMode tunnelMode, SocketDebugEventArgs binaryInfo, byte[] buffer)
			: base(binaryInfo.TunnelType, binaryInfo.TraceFormat, binaryInfo.TraceDirection, buffer, 0, buffer.Length)
		{
			_tunnelMode = tunnelMode;
		}
	}
}

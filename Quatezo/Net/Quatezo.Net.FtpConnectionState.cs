using System;
using System.Security.Permissions;

namespace Quatezo.Net
{
	/// <summary>
	/// Contains information about the connection state, used internally.
	/// </summary>
	[Serializable]
	public class FtpConnectionState
	{
		/// <summary>
		/// Shared instance for a live connection, with native error code 0.
		/// </summary>
		internal static readonly FtpConnectionState ConnectedState = new FtpConnectionState(true, 0);

		private readonly bool m_connected;
		private readonly int m_nativeErrorCode;

		/// <summary>
		/// Gets a value indicating whether there is an active control connection.
		/// </summary>
		public bool Connected
		{
			get { return m_connected; }
		}

		/// <summary>
		/// Gets the native error code.
		/// </summary>
		public int NativeErrorCode
		{
			get { return m_nativeErrorCode; }
		}

		/// <summary>
		/// Instances are immutable; a non-zero error code goes together with a lost or failed
		/// connection.
		/// </summary>
		internal FtpConnectionState(bool connected, int nativeErrorCode)
		{
			m_connected = connected;
			m_nativeErrorCode = nativeErrorCode;
		}
	}
}

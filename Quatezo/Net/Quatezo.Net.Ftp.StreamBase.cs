/*
 * Abstract base for FTP data-connection streams. It holds the data socket, optionally wrapped in a
 * TLS socket, along with the transfer mode, protection level and block-mode buffer, and it
 * implements connecting, accepting, listening, securing and closing. Stream reads, writes and
 * seeks all throw, and Length only reports the length given at construction. A connected socket
 * can pass from one stream to the next: the constructor takes it over, and ReuseDataSocket decides
 * whether to keep it or replace it with a fresh one. ForceClose and Dispose close the socket at
 * most once, using m_isTransferClosed as the guard.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Quatezo.IO;
using Quatezo.NetworkSecure;
using System.Net.Security;

namespace Quatezo.Net
{
	internal abstract class FtpStreamBase : Stream
	{
		/// <summary>
		/// Payload size of one block; the block-mode buffer adds 3 bytes to this for the header.
		/// </summary>
		protected const int BufferSize = 16 * 1024;

		public override int Read(byte[] buffer, int offset, int count)
		{
			throw new NotSupportedException("This stream does not support reading.");
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			throw new NotSupportedException("This stream does not support writing.");
		}

		public override bool CanRead
		{
			get {return false;}
		}

		public override bool CanWrite
		{
			get {return false;}
		}

		public override bool CanSeek
		{
			get {return false;}
		}

		public override long Length
		{
			get {return m_length;}
		}

		public override long Position
		{
			get {throw new NotSupportedException("This stream does not support seek operations.");}
			set {throw new NotSupportedException("This stream does not support seek operations.");}
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException("This stream does not support seek operations.");
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException("This stream does not support seek operations.");
		}

		public override void Flush()
		{
		}

		/// <summary>
		/// Keeps the current socket and returns true only when the mode and protection are
		/// unchanged, the mode is Block, the socket is still connected, and fewer than 300000 ms
		/// have passed since m_lastOpenTick. Otherwise it closes the old socket, creates a new
		/// unconnected one from the given factory or the session's factory, and returns false.
		/// </summary>
		public bool ReuseDataSocket(FtpTransferMode mode, IProxySocketFactory socketFactory, DataProtectionLevel encryptionMode)
		{
			if (m_transferMode == mode && m_encryptionMode == encryptionMode && m_transferMode == FtpTransferMode.Block)
			{
				// The unchecked subtraction stays correct across a TickCount wrap: if last =
				// int.MaxValue-100 and now = int.MinValue+100, the difference wraps to 201 ms.
				int timebase = unchecked(Environment.TickCount - m_lastOpenTick); // in case of wrap-around
				if (m_socket.GetState() == SocketStatus.Connected && timebase < 300000)
				{
					return true;
				}
			}

			// The TLS socket is built over m_socket, so only it is closed here, and both
			// references are dropped.
			if (m_secureSocket != null)
			{
				m_secureSocket.Close();
				m_secureSocket = null;
				m_socket = null;
			}
			else if (m_socket != null)
			{
				m_socket.Close();
				m_socket = null;
			}

			m_transferMode = mode;
			m_encryptionMode = encryptionMode;

			if (socketFactory != null)
			{
				m_socket = socketFactory.CreateSocket();
			}
			else
			{
				m_socket = m_control.m_socketFactory.CreateSocket(m_control.m_proxy);
			}

			// This debug option enlarges the buffers to 256 KB for sending and 4 MB for receiving,
			// and only when the socket is a TcpSocket.
			if ((m_control.sessionOptions & FtpSessionOptions.DebugInterceptStream2) != 0)
			{
				TcpSocket proxySocket = m_socket as TcpSocket;
				if (proxySocket != null)
				{
					proxySocket.SendBufferSize = (256*1024);
					proxySocket.ReceiveBufferSize = (4096*1024);
				}
			}
				
			if (m_transferMode == FtpTransferMode.Block)
			{
				// The buffer is allocated once and kept across reuse; the constructor hands it on
				// to the next stream.
				if (m_buffer == null)
				{
					m_buffer = new byte[BufferSize + 3]; // 3-byte block header
				}
			}

			return false;
		}

		private DebugLevel m_logLevel = DebugLevel.Info;

		/// <summary>
		/// The callback and level are always stored, so a TLS socket created later picks them up.
		/// On an existing TLS socket the debug handler is then attached, updated or detached, and
		/// m_debugHandler keeps it subscribed at most once.
		/// </summary>
		public void SetLogCallback(DebugLevel logLevel, TlsDebugCertificatValidationHandler logCallback)
		{
			m_logCallback = logCallback;
			m_logLevel = logLevel;

			if (m_secureSocket == null)
			{
				return;
			}

			if (m_debugHandler == null)
			{
				if (logCallback == null)
				{
					return;
				}

				m_debugHandler = new SocketDebugEventHandler(OnSocketDebug);
				m_secureSocket.LogLevel = logLevel;
				m_secureSocket.Debug += m_debugHandler;
				return;
			}

			if (logCallback != null)
			{
				m_secureSocket.LogLevel = logLevel;
				return;
			}

			m_secureSocket.LogLevel = DebugLevel.Off;
			m_secureSocket.Debug -= m_debugHandler;
			m_debugHandler = null;
		}

		private void OnSocketDebug(object sender, SocketDebugEventArgs e)
		{
			// The callback is read into a local once, so clearing it between the null check and
			// the call cannot lead to invoking null.
			TlsDebugCertificatValidationHandler logCallback = m_logCallback;
			if (logCallback == null)
			{
				return;
			}

			byte[] rawData = e.GetRawData();
			FtpTraceStreamEventArgs args;
			if (rawData == null)
			{
				args = new FtpTraceStreamEventArgs(NetworkSecureTunnelMode.DataConnection, e);
			}
			else
			{
				args = new FtpTraceStreamEventArgs(NetworkSecureTunnelMode.DataConnection, e, rawData);
			}

			logCallback(m_control, args);
		}

		public RemoteCertificateValidationCallback ValidateCertificate
		{
			get { return m_validateCertificate; }
		}

		/// <summary>
		/// Wraps m_socket in TLS and reapplies the log settings straight away so that handshake
		/// events are traced. A validator is set only when the parameters are not marked as a
		/// resumed session.
		/// </summary>
		public virtual void BeginSecurePendingDataConnection(TlsParameters parameters, RemoteCertificateValidationCallback validateCertificate, TransferState transferState, bool client)
		{
			m_control.ReportDebugInformation(System.Diagnostics.TraceEventType.Verbose, FtpTraceType.Info, "Securing data connection.");
			m_secureSocket = new TlsSocket(m_socket);
			SetLogCallback(m_logLevel, m_logCallback);

			m_secureSocket.Parameters = parameters;
			if ((parameters.Options & TlsOptions.Resumed) == 0)
			{
				m_secureSocket.Parameters.ValidateCertificate = validateCertificate;
			}

			// This flag decides whether the handshake's validator is exposed through
			// ValidateCertificate afterwards. It becomes false only for VsFtpd when the session
			// protection is Clear or lower.
			bool forceNoCloseNotifyReceive = true;

			switch (m_control.ServerType)
			{
				case FtpServerType.Servu:
					m_secureSocket.Parameters.Options |= TlsOptions.DeferTlsSessionClose;
					break;

				case FtpServerType.VsFtpd:
					// vsFTPd fails if CCC was issued
					if (m_control.Protection <= DataProtectionLevel.Clear)
					{
						forceNoCloseNotifyReceive = false;
					}
					break;
			}

			// The timeout is copied from the session before the handshake so the handshake itself
			// is bounded by it.
			m_secureSocket.Timeout = m_control.Timeout;

			// Authenticating...
			try
			{
				m_secureSocket.StartSecure();

				if (forceNoCloseNotifyReceive)
				{
					m_validateCertificate = m_secureSocket.ValidateCertificate;
				}
				else
				{
					m_validateCertificate = null;
				}
			}
			catch
			{
				// On a handshake failure the TLS socket is closed and cleared before rethrowing,
				// so later closes do not touch it.
				m_secureSocket.Close();
				m_secureSocket = null;
				throw;
			}

			// Authentication done.
			m_control.ReportDebugInformation(System.Diagnostics.TraceEventType.Verbose, FtpTraceType.Info, "Data connection secured.");
		}

		/// <summary>
		/// Waits by polling: CheckDisposed is called on the session, then the thread sleeps
		/// interval ms, repeating until completion.
		/// </summary>
		protected void WaitForAsyncResult(IAsyncResult ar, int interval)
		{
			while (!ar.IsCompleted)
			{
				m_control.CheckDisposed();
				System.Threading.Thread.Sleep(interval);
			}
		}

		/// <summary>
		/// Connects with 1 ms polling. A ProxySocketException becomes an FtpException with
		/// ConnectionFailed, and every failure closes the socket before it propagates.
		/// </summary>
		public void BeginConnectData(EndPoint endPoint)
		{
			m_control.CheckConnected();
			IAsyncResult ar = m_socket.BeginConnect(endPoint, null, null);

			try
			{
				WaitForAsyncResult(ar, 1);
				m_socket.EndConnect(ar);
			}
			catch (ProxySocketException ex)
			{
				m_socket.Close();
				throw new FtpException(ex.Message, ex, FtpExceptionStatus.ConnectionFailed);
			}
			catch 
			{
				m_socket.Close();
				throw;
			}
		}

		/// <summary>
		/// Accepts through the given socket and returns the endpoint from EndAccept. The error
		/// handling is the same as in BeginConnectData.
		/// </summary>
		public EndPoint BeginAcceptData(BaseSocket socket)
		{
			m_control.ReportDebugInformation(System.Diagnostics.TraceEventType.Verbose, FtpTraceType.Info, "Accepting data connection.");
			m_control.CheckConnected();
				
			IAsyncResult ar = m_socket.BeginAccept(socket, null, null);
			try
			{
				WaitForAsyncResult(ar, 1);
				return m_socket.EndAccept(ar);
			}
			catch (ProxySocketException ex)
			{
				m_socket.Close();
				throw new FtpException(ex.Message, ex, FtpExceptionStatus.ConnectionFailed);
			}
			catch 
			{
				m_socket.Close();
				throw;
			}
		}

		public IAsyncResult BeginListen()
		{
			return m_socket.BeginListenOneConnection(null, null);
		}

		/// <summary>
		/// Pairs with BeginListen. When cancelled, the listening socket is just closed. Otherwise
		/// the accepted socket replaces m_socket and the listener is closed. Any failure closes
		/// m_socket and rethrows.
		/// </summary>
		public void EndListen(IAsyncResult result, bool cancel)
		{
			try
			{
				if (cancel)
				{
					m_socket.Close();
					m_control.ReportDebugInformation(System.Diagnostics.TraceEventType.Verbose, FtpTraceType.Info, "Data connection not accepted.");
				}
				else
				{
					BaseSocket remote = m_socket.EndListenOneConnection(result);
					m_socket.Close();
					m_socket = remote;
					m_control.ReportDebugInformation(System.Diagnostics.TraceEventType.Verbose, FtpTraceType.Info, "Data connection accepted from {0}.", m_socket.RemoteEndPoint);
				}
			}
			catch
			{
				m_socket.Close();
				throw;
			}
		}

		public FtpResponse ActiveResponse
		{
			get {return m_clonedResponse;}
		}

		internal void AssignParamInternal(FtpResponse response)
		{
			m_clonedResponse = response;
		}

		internal void ForceClose(ForceCloseReason reason)
		{
			// Being idempotent, the method lets Dispose and explicit closes run in any order.
			if (m_isTransferClosed)
			{
				return;
			}

			string description;

			// The reason only selects the log text; ControlConnectionFailed and
			// ControlConnectionReuse share the same message.
			switch (reason)
			{
				case ForceCloseReason.ControlConnectionClosed:
					description = "Control connection was closed, closing current data connection as well.";
					break;

				case ForceCloseReason.ControlConnectionFailed:
				case ForceCloseReason.ControlConnectionReuse:
					description = "Control connection failed, closing current data connection.";
					break;

				case ForceCloseReason.UnableToAbort:
					description = "Unable to abort, closing data connection instead.";
					break;

				case ForceCloseReason.LocalIntervention:
					description = "Error while initializing data connection.";
					break;

				case ForceCloseReason.ReadModeFinalGet:
					description = "Closing currently open block mode data connection.";
					break;

				case ForceCloseReason.WriteModePrematureReply:
					description = "Premature server response while transfering data. Closing data connection.";
					break; 

				case ForceCloseReason.WriteModeUnexpectedReply:
					description = "Unexpected server response while transfering data. Closing data connection.";
					break;

				case ForceCloseReason.WriteModeServerError:
					description = "Error received from the server while transfering data. Closing data connection.";
					break;
				
				default:
					description = "Closing data connection.";
					break;
			}

			m_control.ReportDebugInformation(System.Diagnostics.TraceEventType.Verbose, FtpTraceType.Info, description);
			
			try
			{
				if (m_secureSocket != null)
				{
					m_secureSocket.Close();
					return;
				}

				if (m_socket != null)
				{
					m_socket.Close();
				}
			}
			finally
			{
				// The stream is marked closed even when Close throws, and also on the early return
				// after closing the TLS socket.
				m_isTransferClosed = true;
			}
		}

		protected bool m_isTransferClosed;
		protected Ftp m_control;
		protected BaseSocket m_socket;
		protected FtpResponse m_clonedResponse;
		protected long m_transferred;
		protected string m_ftpPath;
		protected long m_length;
		protected long m_position;
		protected string m_remoteFile;
		protected FtpTransferMode m_transferMode;
		protected DataProtectionLevel m_encryptionMode;
		/// <summary>
		/// Environment.TickCount value that ReuseDataSocket compares against its 300000 ms limit.
		/// </summary>
		protected int m_lastOpenTick;
		protected byte[] m_buffer;
		protected TlsSocket m_secureSocket;

		private RemoteCertificateValidationCallback m_validateCertificate;
		private TlsDebugCertificatValidationHandler m_logCallback;
		private SocketDebugEventHandler m_debugHandler;
		public virtual void SecureDataConnection(TlsParameters parameters, RemoteCertificateValidationCallback validateCertificate, TransferState transferState, bool client) { BeginSecurePendingDataConnection(parameters, validateCertificate, transferState, client); }

		/// <summary>
		/// When the previous stream's socket is still connected, this stream takes over its socket,
		/// TLS socket, buffer, mode, protection and tick. The previous stream's references are
		/// nulled and it is marked closed, so its own ForceClose neither runs nor closes the shared
		/// socket. Otherwise the previous stream is force-closed.
		/// </summary>
		protected FtpStreamBase(Ftp session, FtpStreamBase previousStream, string remoteFile, long index, long length, string remotePath)
		{
			m_control = session;
			
			if (previousStream != null)
			{
				if (previousStream.m_socket != null && previousStream.m_socket.GetState() == SocketStatus.Connected)
				{
					m_lastOpenTick = previousStream.m_lastOpenTick;
					m_transferMode = previousStream.m_transferMode;
					m_buffer = previousStream.m_buffer;
					m_encryptionMode = previousStream.m_encryptionMode;
					m_socket = previousStream.m_socket;
					previousStream.m_socket = null;
					m_secureSocket = previousStream.m_secureSocket;
					previousStream.m_secureSocket = null;
					previousStream.m_isTransferClosed = true;
				}
				else
				{
					previousStream.ForceClose(ForceCloseReason.ReadModeFinalGet);
				}
			}
			
			m_remoteFile = remoteFile;
			m_position = index;
			m_length = length;
			m_ftpPath = remotePath;
		}

		/// <summary>
		/// Base disposal runs first, then ForceClose; repeated disposal only logs and closes once.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (disposing)
			{
				ForceClose(ForceCloseReason.StreamClosed);
			}
		}
	}
}

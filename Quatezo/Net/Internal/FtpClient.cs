/*
 * Runs the FTP control connection: the constructor connects a socket, either directly or through a
 * proxy endpoint. SendRequest and the abort and NOOP senders write command bytes, and
 * ReadControlResponse assembles reply lines into FtpResponse objects. Every send, receive and poll
 * goes through the TLS socket while _isSecured is true and through the raw socket otherwise, so
 * Secure and Downgrade switch the path for all later calls. Received text is buffered in
 * _controlReadBuffer and split into lines by ReadResponseString. A small state machine parses
 * those lines, and its state survives a timed-out read, so a later call resumes the same reply.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Quatezo.Net;
using Quatezo.NetworkSecure;

#pragma warning disable 1591

namespace Quatezo.Net.Internal
{
	internal class FtpClient
	{
		#region Constants

		/// <summary>
		/// Once the buffered unread text grows past 65536 characters, ReadResponseString throws an
		/// invalid-response error.
		/// </summary>
		private const int MaximumFtpResponseLength = 64*1024;
		private const int ReadBufferLength = 4*1024;

		#endregion

		#region Private fields

		private readonly FtpResponse _response = new FtpResponse();
		private readonly byte[] _readBuffer = new byte[ReadBufferLength];
		private readonly Ftp _ultimateFtp;
		private readonly BaseSocket _networkCore;
		private bool _disposed;
		/// <summary>
		/// Decoded text received from the server but not yet consumed as lines; it may hold an
		/// incomplete line or the start of the next reply.
		/// </summary>
		private string _controlReadBuffer = "";
		/// <summary>
		/// Lines of the reply being assembled, each stored with nulls removed and a trailing CRLF.
		/// </summary>
		private string _readResponseString;
		private bool _isSecured;
		private TlsSocket _secureProtocol;
		/// <summary>
		/// Terminator of a multi-line reply: CRLF, the code from the first line, then a space.
		/// </summary>
		private string _readControlCommand;
		/// <summary>
		/// Index of the first CRLF, which is the length of the reply's first line; the terminator
		/// search starts here so the first line itself is never matched.
		/// </summary>
		private int _readControlResponseRawLength;
		/// <summary>
		/// 0 means no reply in progress, 1 means the first line of a reply has been read, and 2
		/// means the parser is inside a multi-line reply waiting for its terminator.
		/// </summary>
		private int _readControlState;
		/// <summary>
		/// Set when the first reply line is parsed, so the SSH banner check runs only once per
		/// connection.
		/// </summary>
		private bool _hasBeenWelcomed;
		private TlsDebugCertificatValidationHandler _traceHandler;
		/// <summary>
		/// Kept even while the connection is unsecured, so that Secure can apply it to the TLS
		/// socket it creates.
		/// </summary>
		private DebugLevel _traceFlags = DebugLevel.Errors;
		private SocketDebugEventHandler _traceStreamHandler;

		#region Public Properties

		/// <summary>
		/// Returns the most recently parsed reply without reading from the network.
		/// </summary>
		public FtpResponse ReadResponse()
		{
			return _response.Compute();
		}

		public bool IsWelcomed
		{
			get { return _hasBeenWelcomed; }
		}

		public int ReadControlState
		{
			get { return _readControlState; }
		}

		public EndPoint RemoteEndPoint
		{
			get { return _networkCore.RemoteEndPoint; }
		}

		public EndPoint LocalEndPoint
		{
			get { return _networkCore.LocalEndPoint; }
		}

		public BaseSocket CoreSocket
		{
			get { return _networkCore; }
		}

		public TlsSocket SecureSocket
		{
			get { return _secureProtocol; }
		}

		#endregion

		#region Constructors

		public FtpClient(Ftp ultimateFtp, FtpProxy socket, string server, int port)
		{
			if (socket != null)
			{
				_networkCore = socket.Core();
			}
			else
			{
				_networkCore = ultimateFtp.NetworkStream.Core(null);
			}

			_ultimateFtp = ultimateFtp;

			// For the Site, User and Open proxy types the connection goes to the host and port
			// already set on NetworkStream; every other type connects to the server and port
			// arguments.
			FtpProxyType ftpProxyType = ultimateFtp.NetworkStream.ProxyType;
			var connectHost = ultimateFtp.NetworkStream.Server;
			var connectPort = ultimateFtp.NetworkStream.Port;

			switch (ftpProxyType)
			{
				case FtpProxyType.Site:
				case FtpProxyType.User:
				case FtpProxyType.Open:
					break;

				default:
					connectHost = server;
					connectPort = port;
					break;
			}

			ultimateFtp.AbortPending();

			// Connects asynchronously and polls for completion in WaitForCompletion, so CheckAbort
			// runs while the connect is pending.
			IAsyncResult asyncResult = _networkCore.BeginConnect(connectHost, connectPort, null, null);

			try
			{
				WaitForCompletion(asyncResult);

				_networkCore.EndConnect(asyncResult);
			}
			catch
			{
				// Any failure while waiting or in EndConnect closes the socket before rethrowing,
				// so a failed constructor leaves no open connection.
				_networkCore.Close();
				throw;
			}

			_ultimateFtp.Trace(TraceEventType.Verbose, FtpTraceType.Info, "Connection established.");
		}

		#endregion

		#endregion

		#region Public methods

		public void Close()
		{
			// Repeated calls do nothing.
			if (_disposed)
			{
				return;
			}

			if (_isSecured)
			{
				// When the connection is secured, closing goes through the TLS socket that wraps
				// _networkCore.
				_secureProtocol.Close();
				_disposed = true;
				_isSecured = false;
				GC.SuppressFinalize(this);
			}
			else
			{
				_networkCore.Close();
				_disposed = true;
				GC.SuppressFinalize(this);
			}
		}

		/// <summary>
		/// Always stores the handler and level, then changes the TLS socket only when secured. It
		/// subscribes on the first non-null handler and updates the level while subscribed. When
		/// the handler becomes null, it unsubscribes and sets the level to None.
		/// </summary>
		public void AttachDebug(DebugLevel archiveDebugFlags, TlsDebugCertificatValidationHandler handler)
		{
			_traceHandler = handler;
			_traceFlags = archiveDebugFlags;

			if (!_isSecured)
			{
				return;
			}

			if (_traceStreamHandler == null)
			{
				if (handler == null)
				{
					return;
				}

				_traceStreamHandler = GetTraceHandler;
				_secureProtocol.LogLevel = archiveDebugFlags;
				_secureProtocol.Debug += _traceStreamHandler;

				return;
			}

			if (handler != null)
			{
				_secureProtocol.LogLevel = archiveDebugFlags;

				return;
			}

			_secureProtocol.LogLevel = DebugLevel.None;
			_secureProtocol.Debug -= _traceStreamHandler;
			_traceStreamHandler = null;
		}

		private void GetTraceHandler(object sender, SocketDebugEventArgs e)
		{
			// The field is read once, so a concurrent AttachDebug with a null handler cannot clear
			// it between the check and the call.
			TlsDebugCertificatValidationHandler handler = _traceHandler;
			if (handler == null)
			{
				return;
			}

			byte[] tempBuffer = e.CopyArray();
			FtpTraceStreamEventArgs arguments;
			// When CopyArray yields null, the arguments are built without a buffer.
			if (tempBuffer == null)
			{
				arguments = new FtpTraceStreamEventArgs(NetworkSecureTunnelMode.ControlConnection, e);
			}
			else
			{
				arguments = new FtpTraceStreamEventArgs(NetworkSecureTunnelMode.ControlConnection, e, tempBuffer);
			}

			handler(_ultimateFtp, arguments);
		}

		public void Secure(TlsParameters protocol)
		{
			_ultimateFtp.Trace(TraceEventType.Verbose, FtpTraceType.Info, "Securing control connection.");

			_secureProtocol = new TlsSocket(_networkCore);
			// _isSecured must be true before AttachDebug is called, because AttachDebug returns
			// early on an unsecured connection.
			_isSecured = true;

			AttachDebug(_traceFlags, _traceHandler);

			_secureProtocol.Parameters = protocol;
			_secureProtocol.Timeout = _ultimateFtp.Timeout;

			try
			{
				// If the handshake fails, the flag is cleared so later calls use the raw socket
				// again, and the TLS socket is closed before rethrowing.
				_secureProtocol.StartSecure();
			}
			catch
			{
				_isSecured = false;
				_secureProtocol.Close();
				throw;
			}

			_ultimateFtp.Trace(TraceEventType.Verbose, FtpTraceType.Info, "Control connection secured.");
		}

		public void Downgrade()
		{
			_ultimateFtp.Trace(TraceEventType.Verbose, FtpTraceType.Info, "Downgrading control connection from TLS/SSL.");

			// Clearing the flag first sends every later send, receive and poll to the raw socket;
			// StopSecure runs under the client timeout.
			_isSecured = false;
			_secureProtocol.Timeout = _ultimateFtp.Timeout;
			_secureProtocol.StopSecure();
			_secureProtocol = null;

			_ultimateFtp.Trace(TraceEventType.Verbose, FtpTraceType.Info, "Control connection downgraded.");
		}

		private void WaitForCompletion(IAsyncResult asyncResult)
		{
			// Sleeps 1 ms per pass and calls CheckAbort on every pass until the operation
			// completes.
			while (!asyncResult.IsCompleted)
			{
				_ultimateFtp.CheckAbort();
				Thread.Sleep(1);
			}
		}

		#region Transfer

		/// <summary>
		/// Bytes 0 to 3 are a prefix that is only ever sent as out-of-band data on a plain
		/// connection; bytes 4 to 9 are the ABOR command line.
		/// </summary>
		private static readonly byte[] BreakCommand = { 0xFF, 0xF4, 0xFF, 0xF2, (byte) 'A', (byte) 'B', (byte) 'O', (byte) 'R', (byte) '\r', (byte) '\n' };
		private static readonly byte[] NoopCommand = { (byte) 'N', (byte) 'O', (byte) 'O', (byte) 'P', (byte) '\r', (byte) '\n' };

		public void SendAbortCommand(bool sendBreakCommand)
		{
			// Over TLS only the ABOR line is sent. The four prefix bytes and out-of-band sending
			// are used only on the raw socket, and there only when sendBreakCommand is true.
			if (_isSecured)
			{
				_secureProtocol.SendAll(BreakCommand, 4, 6, SocketFlags.None);
				_ultimateFtp.Trace(TraceEventType.Transfer, FtpTraceType.Info, "Data sent: ", BreakCommand, 4, 6);
			}
			else
			{
				if (sendBreakCommand)
				{
					_networkCore.SendAll(BreakCommand, 0, 4, SocketFlags.OutOfBand);
					_ultimateFtp.Trace(TraceEventType.Transfer, FtpTraceType.Info, "Data sent: ", BreakCommand, 0, 4);
				}

				_networkCore.SendAll(BreakCommand, 4, 6, SocketFlags.None);
				_ultimateFtp.Trace(TraceEventType.Transfer, FtpTraceType.Info, "Data sent: ", BreakCommand, 4, 6);
			}
		}

		/// <summary>
		/// Writes the six-byte NOOP line directly, bypassing SendRequest and its read of pending
		/// responses.
		/// </summary>
		public void SendNoopCommand()
		{
			if (_isSecured)
			{
				_secureProtocol.SendAll(NoopCommand, 0, 6, SocketFlags.None);
				_ultimateFtp.Trace(TraceEventType.Transfer, FtpTraceType.Info, "Data sent: ", NoopCommand, 0, 6);

				return;
			}

			_networkCore.SendAll(NoopCommand, 0, 6, SocketFlags.None);
			_ultimateFtp.Trace(TraceEventType.Transfer, FtpTraceType.Info, "Data sent: ", NoopCommand, 0, 6);
		}

		#endregion

		#region Request

		/// <summary>
		/// Drops the state of any partly read reply, but _controlReadBuffer is kept, so text
		/// already received is read next.
		/// </summary>
		public void Reset()
		{
			_readControlState = 0;
			_response.Reset();
		}

		public void SendRequest(byte[] requestBuffer)
		{
			// With ReadPendingResponses set, one reply that is waiting, if any arrives within the
			// shorter timeout, is read and its result ignored before sending, so it is not later
			// taken as the reply to this request.
			if ((_ultimateFtp.sessionOptions & FtpSessionOptions.ReadPendingResponses) != 0)
			{
				ReadControlResponse(50000);
			}

			if (_isSecured)
			{
				_secureProtocol.SendAll(requestBuffer);
				_ultimateFtp.Trace(TraceEventType.Transfer, FtpTraceType.Info, "Data sent: ", requestBuffer, 0, requestBuffer.Length);
			}
			else
			{
				_networkCore.SendAll(requestBuffer, 0, requestBuffer.Length, SocketFlags.None);
				_ultimateFtp.Trace(TraceEventType.Transfer, FtpTraceType.Info, "Data sent: ", requestBuffer, 0, requestBuffer.Length);
			}
		}

		#endregion

		private int ReadResponseStream(byte[] readBuffer, int timeout)
		{
			// Returns 0 only when nothing is readable before the timeout; a closed connection
			// throws instead, so callers treat 0 as a timeout.
			if (!Poll(timeout))
			{
				return 0;
			}

			int bytesRead;

			if (_isSecured)
			{
				// Both paths fill the _readBuffer field.
				bytesRead = _secureProtocol.Receive(_readBuffer);
			}
			else
			{
				bytesRead = _networkCore.Receive(_readBuffer, 0, _readBuffer.Length, SocketFlags.None);
			}

			if (bytesRead == 0)
			{
				_ultimateFtp.Trace(TraceEventType.Verbose, FtpTraceType.Info, "Control connection closed.");

				throw new FtpException("The server has closed the connection.", FtpExceptionStatus.ConnectionClosed);
			}

			_ultimateFtp.Trace(TraceEventType.Transfer, FtpTraceType.Info, "Data received: ", _readBuffer, 0, bytesRead);

			return bytesRead;
		}

		public bool Poll(int timeout)
		{
			return (_isSecured ? _secureProtocol : _networkCore).Poll(timeout, PollMode.Read);
		}

		public bool PollRead(int timeout)
		{
			// Text already buffered counts as readable, since ReadResponseString consumes the
			// buffer before it touches the socket.
			if (_controlReadBuffer.Length > 0)
			{
				return true;
			}

			return Poll(timeout);
		}

		/// <summary>
		/// Returns true after appending exactly one line to resultString, and reads from the socket
		/// only when the buffer holds no complete line. It returns false on a poll timeout and
		/// leaves any partial line buffered.
		/// </summary>
		private bool ReadResponseString(ref string resultString, int timeout)
		{
			do
			{
				if (_controlReadBuffer.Length > 0)
				{
					int newLineIndex = _controlReadBuffer.IndexOf('\n');
					if (newLineIndex >= 0)
					{
						string rawLine;

						// Strips the trailing LF and an optional CR before it; for example, the
						// buffer "220 Ready\r\n331 x" gives rawLine "220 Ready" and leaves "331 x"
						// buffered.
						if (newLineIndex == 0)
						{
							rawLine = "";
						}
						else if (_controlReadBuffer[newLineIndex - 1] == '\r')
						{
							rawLine = _controlReadBuffer.Substring(0, newLineIndex - 1);
						}
						else
						{
							rawLine = _controlReadBuffer.Substring(0, newLineIndex);
						}

						// If TryDecryptResponseLine replaces the line, the new text has its CRs
						// removed and may hold several lines, each passed to Sendline separately;
						// that decrypted text is what is appended.
						if (_ultimateFtp.TryDecryptResponseLine(ref rawLine))
						{
							rawLine = rawLine.Replace("\r", "");

							foreach (string line in rawLine.Split(new[] { '\n' }))
							{
								_ultimateFtp.Sendline(line);
							}
						}
						else
						{
							_ultimateFtp.Sendline(rawLine);
						}

						resultString += rawLine.Replace("\0", "") + "\r\n";
						_controlReadBuffer = _controlReadBuffer.Substring(newLineIndex + 1);

						// Marks that a reply has started, so ReadControlResponse parses this line
						// as the status line.
						if (_readControlState == 0)
						{
							_readControlState = 1;
						}

						return true;
					}
				}

				int bytesRead = ReadResponseStream(_readBuffer, timeout);
				if (bytesRead == 0)
				{
					_ultimateFtp.Trace(TraceEventType.Transfer, FtpTraceType.Info, "No response available on control connection.");

					return false;
				}

				// Each chunk is decoded with the client encoding and appended. Once the buffer
				// exceeds MaximumFtpResponseLength, the loop exits and throws.
				_controlReadBuffer += _ultimateFtp.GetCoreEncoding().GetString(_readBuffer, 0, bytesRead);
			} while (_controlReadBuffer.Length <= MaximumFtpResponseLength);

			throw new FtpException("FTP response is too long.", FtpExceptionStatus.InvalidResponse);
		}

		public FtpResponse ReadControlResponse()
		{
			return ReadControlResponse(1000000);
		}

		private FtpResponse ReadControlResponse(int timeout)
		{
			// Only a fresh reply clears the accumulators; in state 1 or 2, an earlier call timed
			// out partway through a reply and this call continues it.
			if (_readControlState == 0)
			{
				_readResponseString = "";
				_readControlResponseRawLength = 0;
				_readControlCommand = null;
				_response.Reset();
			}

			int readControlEndOfResponseIndex;

			while (true)
			{
				if (!ReadResponseString(ref _readResponseString, timeout))
				{
					// On timeout, returns null with the state kept, so the next call resumes the
					// same reply.
					return null;
				}

				switch (_readControlState)
				{
					case 1:
						_readControlResponseRawLength = _readResponseString.IndexOf("\r\n", StringComparison.Ordinal);

						// A status line needs at least three code characters and a separator
						// before its CRLF.
						if (_readControlResponseRawLength >= 4)
						{
							if (!_hasBeenWelcomed)
							{
								_hasBeenWelcomed = true;

								// Only the very first line of the connection is checked for an SSH
								// banner.
								if (_readResponseString.StartsWith("SSH-", StringComparison.Ordinal))
								{
									throw new FtpException("You are trying to connect to an SSH server that is not supported by UltimateFtp. Please use UltimateSftp or UltimateSsh instead. It is available at http://www.products.example/sftp/ and http://www.products.example/ssh/", FtpExceptionStatus.InvalidResponse);
								}
							}

							_response.ParseStatusLine(_readResponseString, _readControlResponseRawLength);

							// The fourth character decides the form: a space ends a single-line
							// reply, and a hyphen starts a multi-line reply that ends at a line
							// beginning with the same code and a space.
							switch (_readResponseString[3])
							{
								case ' ':
									_readControlState = 0;

									return _response.Compute();

								case '-':
									// For example, the first line "211-Features" gives the
									// terminator "\r\n211 ".
									_readControlCommand = "\r\n" + _response.Code + " ";
									_readControlState = 2;
									break;

								default:
									throw new FtpException(String.Format("Invalid FTP response ({0}).", "A"), FtpExceptionStatus.InvalidResponse);
							}
						}
						else
						{
							// A first line shorter than four characters is rejected, and the
							// message carries its length; for example, "22" gives B2.
							throw new FtpException(
								String.Format("Invalid FTP response ({0}).", "B" + _readControlResponseRawLength),
								FtpExceptionStatus.InvalidResponse);
						}

						break;
				}

				if (_readControlState == 2)
				{
					// Searches from the end of the first line. For example, in "211-Features\r\n
					// MDTM\r\n211 End\r\n" the match is at 19, and adding 2 below gives 21, the
					// start of the final line.
					readControlEndOfResponseIndex = _readResponseString.IndexOf(_readControlCommand, _readControlResponseRawLength, StringComparison.Ordinal);
					if (readControlEndOfResponseIndex >= 0)
					{
						break;
					}
				}
			}

			_readControlState = 0;
			// Passes the index where the final line starts, after the terminator's CRLF.
			_response.ParseMultilineResponse(_readResponseString, readControlEndOfResponseIndex + 2);

			return _response.Compute();
		}

		#endregion
	}
}

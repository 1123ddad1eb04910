using System;
using System.Diagnostics;
using System.Net.Security;
using System.Security.Cryptography;
using System.Text;
using Quatezo.IO;

namespace Quatezo.Net
{
	/// <summary>
	/// The session state the other partials use, connecting and disconnecting, and the settings around them.
	/// </summary>
	public partial class Ftp
	{
		static int lastUniqueId;

		internal Internal.FtpClient controlClient;      // control connection
		FtpStreamBase dataStream;                        // current data stream
		ThrottledStream throttledStream;                        // its speed-limited wrapper
		RemoteFileSystemState sessionState;
		TransferState currentTransferState;
		object runningTransfer;                            // the transfer running, or null
		TlsParameters tlsParameters;                        // TLS parameters of the session
		object Quatezo_QOC, Quatezo_P2D, Quatezo_ITE;
		bool operationInProgress;                              // operation lock taken
		bool abortRequested;                              // abort requested
		bool connected;                              // connected
		bool loggedIn;                              // logged in
		bool utf8Commands;                              // UTF-8 commands
		bool preTransferAllowed;                              // PRET allowed
		bool controlConnectionSecured;                              // control connection secured
		bool skipCommandResponses;                              // nested call: skip the lock
		bool alwaysUseServerAddress;                              // use the control address for passive data
		bool sendNoopDuringTransfer;                              // send NOOPs during transfers
		bool querySizeBeforeDownload = true;                       // ask SIZE before RETR
		bool showHiddenFiles;                              // LIST -la
		bool cacheWorkingDirectory;                              // keep the working directory cached
		int lastActivityTick;                               // tick of the last activity
		int sentTransferType;                               // TYPE sent (-1 none)
		int lastNoopTick;                               // tick of the last NOOP
		int pendingNoopCount;                               // NOOP replies outstanding
		int sslTestTimeout;
		int connectedPort;                               // server port
		int downloadChunkSize = 16384;                       // download read size
		int maxDownloadSpeed;                               // max download speed, bytes/s
		int maxUploadSpeed;                               // max upload speed, bytes/s
		string connectedHost;                            // server name
		string userSuffix;                            // FTP proxy suffix of USER
		string passwordSuffix;                            // FTP proxy suffix of PASS
		string loggedInUser;                            // user logged in
		string cachedWorkingDirectory;                            // cached working directory
		FtpFeatures serverFeatures;                       // FEAT
		FileTransferType fileTransferType;
		FtpTransferMode configuredTransferMode = FtpTransferMode.Stream;
		FtpTransferMode sentTransferMode;                   // MODE sent
		FtpProxy proxySettings;                          // proxy of this connection
		FtpServerType detectedServerType;
		SecurityMode sessionSecurityMode;
		ICryptoTransform commandEncryptor, responseDecryptor;
		TlsDebugCertificatValidationHandler tlsDebugHandler;
		long sentRestartOffset;                              // REST offset sent
		FtpListItemReceivedEventHandler listItemReceived;
		object[] authenticationParameters;                          // credentials given
		object[] connectionParameters;
		DataProtectionLevel dataProtectionLevel;                        // PROT level sent
		ProtectionBufferSizeSupport protectionBufferSizeSupport;
		Quatezo_FV Quatezo_IRI, Quatezo_JRI, Quatezo_ORI;
		FtpMode mode;
		EventHandler<AsyncMethodCompletedEventArgs> n, o, p, q;

		#region Connecting

		/// <summary>
		/// Connects to a server on the default port (990 for implicit TLS, else 21).
		/// </summary>
		public void Connect(string serverName)
		{
			Connect(serverName, DefaultPort);
		}

		/// <summary>
		/// Connects to a server without TLS.
		/// </summary>
		public void Connect(string serverName, int serverPort)
		{
			Connect(serverName, serverPort, null, SecurityMode.None);
		}

		/// <summary>
		/// Connects to a server: server name, then optionally the port, the <see cref="TlsSettings"/> and the
		/// <see cref="SecurityMode"/>.
		/// </summary>
		public void Connect(params object[] parameters)
		{
			if (parameters == null || parameters.Length == 0 || !(parameters[0] is string))
				throw new ArgumentException("Parameter list must start with the server name.", "parameters");
			SecurityMode security = parameters.Length > 3 ? (SecurityMode)parameters[3] : SecurityMode.None;
			int port = parameters.Length > 1 ? (int)parameters[1] : security == SecurityMode.Implicit ? DefaultImplicitSslPort : DefaultPort;
			Connect((string)parameters[0], port, parameters.Length > 2 ? (TlsSettings)parameters[2] : null, security);
		}

		/// <summary>
		/// Connects to a server and reads its welcome; with <see cref="SecurityMode.Explicit"/> the control connection
		/// is secured by AUTH TLS, with <see cref="SecurityMode.Implicit"/> TLS starts at once.
		/// </summary>
		public void Connect(string serverName, int serverPort, TlsSettings settings, SecurityMode security)
		{
			if (serverName == null)
				throw new ArgumentNullException("serverName");
			if (serverName.Length == 0)
				throw new ArgumentException("Server name cannot be empty.", "serverName");
			if (serverPort < 1 || serverPort > 65535)
				throw new ArgumentOutOfRangeException("serverPort", serverPort, "Argument is out of range of valid values.");

			AcquireLock();
			try
			{
				SetState(RemoteFileSystemState.Connecting);
				connectionParameters = new object[] { serverName, serverPort, settings, security };
				proxySettings = configuredProxy.CloneInternal();
				connectedHost = serverName;
				connectedPort = serverPort;
				if (settings == null)
					settings = new TlsSettings();
				tlsParameters = new TlsParameters { TargetHost = serverName, Protocols = settings.Protocols, ClientCertificates = settings.ClientCertificates, ValidateCertificate = settings.ServerCertificateValidationCallback };

				controlClient = new Internal.FtpClient(this, null, serverName, serverPort);
				controlClient.AttachDebug(tlsDebugLevel, tlsDebugHandler);
				connected = true;
				lastNoopTick = Environment.TickCount;
				if (security == SecurityMode.Implicit)
					Secure();
				SetState(RemoteFileSystemState.ReceivingReply);
				ReadResponse(2);
				if (security == SecurityMode.Explicit)
				{
					WriteCommand("AUTH TLS");
					ReadResponse(2);
					Secure();
				}
				sessionSecurityMode = security;
				// Through a USER proxy the server goes with the user name (USER user@host[:port]).
				if (proxySettings.ProxyType == FtpProxyType.User)
					userSuffix = "@" + serverName + (serverPort == DefaultPort ? "" : ":" + serverPort);

				WriteCommand("FEAT");
				FtpResponse features = ReadResponse(0);
				if (features.Group == 2)
					serverFeatures = ParseFeatures(features.RawResponse);
			}
			catch (Exception ex)
			{
				if (sessionState != RemoteFileSystemState.Disconnected && sessionState != RemoteFileSystemState.Disposed)
					ForceClose(ForceCloseReason.ControlConnectionFailed);
				HandleException(ex);
				throw;
			}
			finally
			{
				ReleaseLock();
			}
		}

		void Secure()
		{
			controlClient.Secure(tlsParameters.Clone());
			controlConnectionSecured = true;
		}

		/// <summary>The features a FEAT reply lists.</summary>
		internal static FtpFeatures ParseFeatures(string reply)
		{
			FtpFeatures features = FtpFeatures.None;
			foreach (string line in reply.Split('\n'))
			{
				string feature = line.Trim().ToUpperInvariant();
				if (feature.StartsWith("MLST", StringComparison.Ordinal)) features |= FtpFeatures.MachineProcessingList;
				else if (feature.StartsWith("MFMT", StringComparison.Ordinal)) features |= FtpFeatures.ModifyFileModificationTime;
				else if (feature.StartsWith("PRET", StringComparison.Ordinal)) features |= FtpFeatures.PreTransferCommand;
				else if (feature.StartsWith("SSCN", StringComparison.Ordinal)) features |= FtpFeatures.SetSecuredClientNegotiation;
				else if (feature.StartsWith("XCRC", StringComparison.Ordinal)) features |= FtpFeatures.XcrcChecksum;
				else if (feature.StartsWith("XMD5", StringComparison.Ordinal)) features |= FtpFeatures.Xmd5Hash;
				else if (feature.StartsWith("XSHA1", StringComparison.Ordinal)) features |= FtpFeatures.Xsha1Hash;
				else if (feature == "MODE Z") features |= FtpFeatures.ModeZlib;
				else if (feature.StartsWith("HOST", StringComparison.Ordinal)) features |= FtpFeatures.HostCommand;
				else if (feature.StartsWith("UTF8", StringComparison.Ordinal)) features |= FtpFeatures.Utf8Encoding;
			}
			return features;
		}

		/// <summary>
		/// Logs out (QUIT) and closes the connection.
		/// </summary>
		public void Disconnect()
		{
			AcquireLock();
			try
			{
				if (!connected)
					return;
				try
				{
					WriteCommand("QUIT");
					ReadResponse(0);
				}
				catch (FtpException ex)
				{
					ReportDebugInformation(TraceEventType.Verbose, FtpTraceType.Info, "QUIT failed: {0}", ex.Message);
				}
				ForceClose(ForceCloseReason.ControlConnectionClosed);
			}
			finally
			{
				ReleaseLock();
			}
		}

		// After a logon: UTF-8 commands where the server offers them.
		void EnableUtf8()
		{
			if ((serverFeatures & enabledFeatures & FtpFeatures.Utf8Encoding) == 0)
				return;
			WriteCommand("OPTS UTF8 ON");
			utf8Commands = ReadResponse(0).Group == 2;
		}

		// After a logon: protect the data connections of a secured session.
		void ProtectDataConnections()
		{
			if (sessionSecurityMode != SecurityMode.None)
				SetDataProtection(true);
		}

		// After a logon the working directory may differ from the one before.
		void ClearCachedDirectory()
		{
			cachedWorkingDirectory = null;
		}

		#endregion

		#region Properties

		/// <summary>Gets the <see cref="RemoteFileSystemState"/>.</summary>
		public RemoteFileSystemState State { get { return sessionState; } }

		public bool IsConnected { get { return connected; } }

		public bool IsAuthenticated { get { return loggedIn; } }

		public bool IsBusy { get { return operationInProgress; } }

		public string ServerName { get { return connectedHost; } }

		public int ServerPort { get { return connectedPort; } }

		public string UserName { get { return loggedInUser; } }

		/// <summary>Gets whether the control connection is secured.</summary>
		public bool IsSecured { get { return controlConnectionSecured; } }

		/// <summary>Gets or sets the timeout of a command and of a data transfer, in milliseconds (0 waits without end).</summary>
		public int Timeout { get { return commandTimeout; } set { commandTimeout = value; } }

		/// <summary>Gets or sets ASCII or binary transfers (TYPE A / TYPE I).</summary>
		public FileTransferType TransferType { get { return fileTransferType; } set { fileTransferType = value; } }

		/// <summary>Gets or sets passive or active data connections.</summary>
		public FtpMode Mode { get { return mode; } set { mode = value; } }

		/// <summary>Gets or sets stream or compressed (MODE Z) data transfers.</summary>
		public FtpTransferMode TransferMode { get { return configuredTransferMode; } set { configuredTransferMode = value; } }

		/// <summary>Gets or sets the proxy server settings used by the next connection.</summary>
		public FtpProxy Proxy { get { return configuredProxy; } set { configuredProxy = value ?? new FtpProxy(); } }

		/// <summary>Gets or sets the encoding of commands and replies unless the server speaks UTF-8.</summary>
		public Encoding Encoding { get { return commandEncoding; } set { commandEncoding = value ?? Encoding.Default; } }

		public int MaxDownloadSpeed { get { return maxDownloadSpeed; } set { maxDownloadSpeed = value; } }

		public int MaxUploadSpeed { get { return maxUploadSpeed; } set { maxUploadSpeed = value; } }

		/// <summary>Gets the server type detected.</summary>
		public FtpServerType ServerType { get { return detectedServerType; } }

		/// <summary>Gets the features the server announced (FEAT).</summary>
		public FtpFeatures ServerFeatures { get { return serverFeatures; } }

		/// <summary>Occurs for each item a listing receives.</summary>
		public event FtpListItemReceivedEventHandler ListItemReceived { add { listItemReceived += value; } remove { listItemReceived -= value; } }

		public event RemoteFileSystemStateChangedEventHandler StateChanged;

		/// <summary>Occurs for each command sent and each reply line received.</summary>
		public event CommandResponseEventHandler CommandResponse;

		protected virtual void OnStateChanged(RemoteFileSystemStateChangedEventArgs e)
		{
			RemoteFileSystemStateChangedEventHandler handler = StateChanged;
			if (handler != null)
				handler(this, e);
		}

		protected virtual void OnCommandResponse(CommandResponseEventArgs e)
		{
			CommandResponseEventHandler handler = CommandResponse;
			if (handler != null)
				handler(this, e);
		}

		#endregion

		#region The names the control and data connections use

		internal FtpProxy NetworkStream { get { return proxySettings; } }
		internal WebProxyEx m_socketFactory = new WebProxyEx();
		internal FtpProxy m_proxy { get { return proxySettings; } }
		internal DataProtectionLevel Protection { get { return dataProtectionLevel; } }
		internal void AbortPending() { abortRequested = false; UpdateLastActivity(); }
		internal void CheckDisposed() { if (sessionState == RemoteFileSystemState.Disposed) throw new ObjectDisposedException(ComponentName); CheckAbort(); }
		internal void CheckConnected() { EnsureConnected(); }
		internal Encoding GetCoreEncoding() { return GetCommandEncoding(); }
		internal void Sendline(string line) { OnResponseReceived(line); }

		#endregion
	}
}

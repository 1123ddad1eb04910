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
		internal const string Quatezo_RS = ComponentName;
		static int Quatezo_SOC;

		internal Internal.FtpClient Quatezo_B6G;      // control connection
		FtpStreamBase Quatezo_WQD;                        // current data stream
		Quatezo_YU Quatezo_UQI;                        // its speed-limited wrapper
		RemoteFileSystemState Quatezo_P1B;
		TransferState Quatezo_V7E;
		object Quatezo_W7E;                            // the transfer running, or null
		Quatezo_SJ Quatezo_R3C;                        // TLS parameters of the session
		object Quatezo_QOC, Quatezo_P2D, Quatezo_ITE;
		bool Quatezo_X7E;                              // operation lock taken
		bool Quatezo_Y7E;                              // abort requested
		bool Quatezo_A8E;                              // connected
		bool Quatezo_B8E;                              // logged in
		bool Quatezo_WQI;                              // UTF-8 commands
		bool Quatezo_KRI;                              // PRET allowed
		bool Quatezo_K8E;                              // control connection secured
		bool Quatezo_VQI;                              // nested call: skip the lock
		bool Quatezo_XSI;                              // use the control address for passive data
		bool Quatezo_CSI;                              // send NOOPs during transfers
		bool Quatezo_UHI = true;                       // ask SIZE before RETR
		bool Quatezo_VWI;                              // LIST -la
		bool Quatezo_I4I;                              // keep the working directory cached
		int Quatezo_Z7E;                               // tick of the last activity
		int Quatezo_YQI;                               // TYPE sent (-1 none)
		int Quatezo_ERI;                               // tick of the last NOOP
		int Quatezo_FRI;                               // NOOP replies outstanding
		int Quatezo_HRI;
		int Quatezo_ZQC;                               // server port
		int Quatezo_QQI = 16384;                       // download read size
		int Quatezo_SQI;                               // max download speed, bytes/s
		int Quatezo_RQI;                               // max upload speed, bytes/s
		string Quatezo_YQC;                            // server name
		string Quatezo_CRI;                            // FTP proxy suffix of USER
		string Quatezo_DRI;                            // FTP proxy suffix of PASS
		string Quatezo_TLC;                            // user logged in
		string Quatezo_NRI;                            // cached working directory
		FtpFeatures Quatezo_E8E;                       // FEAT
		FileTransferType Quatezo_XQI;
		FtpTransferMode Quatezo_ZQI = FtpTransferMode.Stream;
		FtpTransferMode Quatezo_ARI;                   // MODE sent
		FtpProxy Quatezo_BRI;                          // proxy of this connection
		FtpServerType Quatezo_GRI;
		SecurityMode Quatezo_JCH;
		ICryptoTransform Quatezo_BOE, Quatezo_COE;
		TlsDebugCertificatValidationHandler Quatezo_L8E;
		long Quatezo_PRI;                              // REST offset sent
		FtpListItemReceivedEventHandler Quatezo_XWI;
		object[] Quatezo_G4I;                          // credentials given
		object[] connectionParameters;
		Quatezo_EV Quatezo_MRI;                        // PROT level sent
		Quatezo_HV Quatezo_LRI;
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

			Quatezo_R8E();
			try
			{
				Quatezo_Z8E(RemoteFileSystemState.Connecting);
				connectionParameters = new object[] { serverName, serverPort, settings, security };
				Quatezo_BRI = Quatezo_CRC.CloneInternal();
				Quatezo_YQC = serverName;
				Quatezo_ZQC = serverPort;
				if (settings == null)
					settings = new TlsSettings();
				Quatezo_R3C = new Quatezo_SJ { TargetHost = serverName, Protocols = settings.Protocols, ClientCertificates = settings.ClientCertificates, ValidateCertificate = settings.ServerCertificateValidationCallback };

				Quatezo_B6G = new Internal.FtpClient(this, null, serverName, serverPort);
				Quatezo_B6G.Quatezo_LBF(Quatezo_M8E, Quatezo_L8E);
				Quatezo_A8E = true;
				Quatezo_ERI = Environment.TickCount;
				if (security == SecurityMode.Implicit)
					Secure();
				Quatezo_Z8E(RemoteFileSystemState.ReceivingReply);
				Quatezo_EAF(2);
				if (security == SecurityMode.Explicit)
				{
					Quatezo_DAF("AUTH TLS");
					Quatezo_EAF(2);
					Secure();
				}
				Quatezo_JCH = security;
				// Through a USER proxy the server goes with the user name (USER user@host[:port]).
				if (Quatezo_BRI.ProxyType == FtpProxyType.User)
					Quatezo_CRI = "@" + serverName + (serverPort == DefaultPort ? "" : ":" + serverPort);

				Quatezo_DAF("FEAT");
				FtpResponse features = Quatezo_EAF(0);
				if (features.Group == 2)
					Quatezo_E8E = ParseFeatures(features.RawResponse);
			}
			catch (Exception ex)
			{
				if (Quatezo_P1B != RemoteFileSystemState.Disconnected && Quatezo_P1B != RemoteFileSystemState.Disposed)
					Quatezo_FOC(Quatezo_GV.B);
				Quatezo_L9E(ex);
				throw;
			}
			finally
			{
				Quatezo_T8E();
			}
		}

		void Secure()
		{
			Quatezo_B6G.Secure(Quatezo_R3C.Clone());
			Quatezo_K8E = true;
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
			Quatezo_R8E();
			try
			{
				if (!Quatezo_A8E)
					return;
				try
				{
					Quatezo_DAF("QUIT");
					Quatezo_EAF(0);
				}
				catch (FtpException ex)
				{
					Quatezo_UQE(TraceEventType.Verbose, Quatezo_YQ.Info, "QUIT failed: {0}", ex.Message);
				}
				Quatezo_FOC(Quatezo_GV.A);
			}
			finally
			{
				Quatezo_T8E();
			}
		}

		// After a logon: UTF-8 commands where the server offers them.
		void Quatezo_LUI()
		{
			if ((Quatezo_E8E & Quatezo_U7E & FtpFeatures.Utf8Encoding) == 0)
				return;
			Quatezo_DAF("OPTS UTF8 ON");
			Quatezo_WQI = Quatezo_EAF(0).Group == 2;
		}

		// After a logon: protect the data connections of a secured session.
		void Quatezo_PUI()
		{
			if (Quatezo_JCH != SecurityMode.None)
				Quatezo_YSI(true);
		}

		// After a logon the working directory may differ from the one before.
		void Quatezo_RUI()
		{
			Quatezo_NRI = null;
		}

		#endregion

		#region Properties

		/// <summary>Gets the <see cref="RemoteFileSystemState"/>.</summary>
		public RemoteFileSystemState State { get { return Quatezo_P1B; } }

		public bool IsConnected { get { return Quatezo_A8E; } }

		public bool IsAuthenticated { get { return Quatezo_B8E; } }

		public bool IsBusy { get { return Quatezo_X7E; } }

		public string ServerName { get { return Quatezo_YQC; } }

		public int ServerPort { get { return Quatezo_ZQC; } }

		public string UserName { get { return Quatezo_TLC; } }

		/// <summary>Gets whether the control connection is secured.</summary>
		public bool IsSecured { get { return Quatezo_K8E; } }

		/// <summary>Gets or sets the timeout of a command and of a data transfer, in milliseconds (0 waits without end).</summary>
		public int Timeout { get { return Quatezo_MSC; } set { Quatezo_MSC = value; } }

		/// <summary>Gets or sets ASCII or binary transfers (TYPE A / TYPE I).</summary>
		public FileTransferType TransferType { get { return Quatezo_XQI; } set { Quatezo_XQI = value; } }

		/// <summary>Gets or sets passive or active data connections.</summary>
		public FtpMode Mode { get { return mode; } set { mode = value; } }

		/// <summary>Gets or sets stream or compressed (MODE Z) data transfers.</summary>
		public FtpTransferMode TransferMode { get { return Quatezo_ZQI; } set { Quatezo_ZQI = value; } }

		/// <summary>Gets or sets the proxy server settings used by the next connection.</summary>
		public FtpProxy Proxy { get { return Quatezo_CRC; } set { Quatezo_CRC = value ?? new FtpProxy(); } }

		/// <summary>Gets or sets the encoding of commands and replies unless the server speaks UTF-8.</summary>
		public Encoding Encoding { get { return Quatezo_DRC; } set { Quatezo_DRC = value ?? Encoding.Default; } }

		public int MaxDownloadSpeed { get { return Quatezo_SQI; } set { Quatezo_SQI = value; } }

		public int MaxUploadSpeed { get { return Quatezo_RQI; } set { Quatezo_RQI = value; } }

		/// <summary>Gets the server type detected.</summary>
		public FtpServerType ServerType { get { return Quatezo_GRI; } }

		/// <summary>Gets the features the server announced (FEAT).</summary>
		public FtpFeatures ServerFeatures { get { return Quatezo_E8E; } }

		/// <summary>Occurs for each item a listing receives.</summary>
		public event FtpListItemReceivedEventHandler ListItemReceived { add { Quatezo_XWI += value; } remove { Quatezo_XWI -= value; } }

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

		internal FtpProxy NetworkStream { get { return Quatezo_BRI; } }
		internal WebProxyEx m_socketFactory = new WebProxyEx();
		internal FtpProxy m_proxy { get { return Quatezo_BRI; } }
		internal Quatezo_RV Options { get { return Quatezo_HPC; } }
		internal Quatezo_RV Diagnostics { get { return Quatezo_HPC; } }
		internal Quatezo_EV Protection { get { return Quatezo_MRI; } }
		internal void AbortPending() { Quatezo_Y7E = false; Quatezo_TRE(); }
		internal void CheckAbort() { Quatezo_I9E(); }
		internal void CheckDisposed() { if (Quatezo_P1B == RemoteFileSystemState.Disposed) throw new ObjectDisposedException(Quatezo_RS); Quatezo_I9E(); }
		internal void CheckConnected() { Quatezo_C9E(); }
		internal Encoding GetCoreEncoding() { return GetCommandEncoding(); }
		internal Encoding Quatezo_TWF() { return GetCommandEncoding(); }
		internal bool IsSendlined(ref string line) { return Quatezo_GSI(ref line); }
		internal void Sendline(string line) { OnResponseReceived(line); }
		void Quatezo_VAF(string command) { OnCommandSent(command); }
		internal void Trace(TraceEventType type, Quatezo_YQ category, string message, byte[] data, int offset, int count) { Quatezo_UQE(type, category, message, data, offset, count); }
		internal void ReportDebugInformation(TraceEventType type, Quatezo_YQ category, string format, params object[] args) { Quatezo_UQE(type, category, format, args); }
		FtpResponse Quatezo_CAF(string command) { return SendSimpleCommand(command); }
		long Quatezo_QWI(string command, bool listing, string remotePath, long remoteLength, FileSystem destinationFileSystem, string destinationPath, System.IO.Stream destinationStream, long remoteOffset, bool fireEvents, bool verify) { return DownloadStream(command, listing, remotePath, remoteLength, destinationFileSystem, destinationPath, destinationStream, remoteOffset, fireEvents, verify); }
		Quatezo_JV Quatezo_KWI(string command, string argument, string remotePath, FileSystem sourceFileSystem, string sourcePath, System.IO.Stream sourceStream, long remoteOffset, long localOffset, long length, bool fireEvents) { return UploadStream(command, argument, remotePath, sourceFileSystem, sourcePath, sourceStream, remoteOffset, localOffset, length, fireEvents); }
		Quatezo_JV Quatezo_ZWI(string command, string remotePath, string localPath, long remoteOffset, long localOffset, long length, bool resume) { return RootAppendFile(command, remotePath, localPath, remoteOffset, localOffset, length, resume); }
		static string Quatezo_CXI(FtpChecksumType type, string localPath, int offset, long length) { return RootChecksum(type, localPath, offset, length); }
		static string Quatezo_CXI(FtpChecksumType type, System.IO.Stream input, long count) { return RootChecksum(type, input, count); }
		System.Net.Sockets.SocketException Quatezo_DFF() { return TestConnection(); }
		System.IAsyncResult Quatezo_JUC(System.AsyncCallback callback, object state, System.Reflection.MethodInfo method, params object[] args) { return BeginInvokeMethod(callback, state, method, args); }

		#endregion
	}
}

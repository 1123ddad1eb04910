using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;

namespace Quatezo.Net.Mail
{
	/// <summary>
	/// POP3 client: connects (plain, STLS or implicit TLS), logs in (USER/PASS, APOP, SASL or
	/// SSPI), reads the mailbox size, lists messages into a <see cref="Pop3MessageCollection"/>,
	/// downloads messages and their headers, deletes and undeletes. One operation runs at a time;
	/// <see cref="Abort"/> and <see cref="Timeout"/> stop one that waits for the server.
	/// </summary>
	public class Pop3Client : IDisposable
	{
		private readonly MailClientSession session;
		private Pop3Connection connection;
		private string serverName;
		private string timestamp;
		private readonly List<string> capabilities = new List<string>();
		private bool authenticated;
		private bool disposed;

		/// <summary>Set by <see cref="SendCommand"/> until <see cref="ReadResponse"/> reads the response: null, or whether it is multi-line.</summary>
		private bool? pendingResponse;

		public Pop3Client()
		{
			session = new MailClientSession(this, "POP3");
		}

		/// <summary>Raised on connecting and while a message or its headers are received.</summary>
		public event EventHandler<Pop3ProgressEventArgs> Progress;

		/// <summary>Raised by <see cref="ListMessages"/> for each message listed.</summary>
		public event EventHandler<Pop3MessageListProgressEventArgs> MessageListProgress;

		/// <summary>Milliseconds to wait for the server before an operation fails; 0 or less waits without end.</summary>
		public int Timeout
		{
			get { return session.Timeout; }
			set { session.Timeout = value; }
		}

		/// <summary>Checks the server's certificate on a TLS connection; with none, the system's own check decides.</summary>
		public RemoteCertificateValidationCallback ServerCertificateValidationCallback { get; set; }

		internal Encoding Encoding
		{
			get { return session.Encoding; }
		}

		/// <summary>The login methods the server offers, strongest first (Auto takes the first).</summary>
		public MailClientAuthenticationMethod[] SupportedAuthenticationMethods
		{
			get
			{
				if (connection == null) throw new InvalidOperationException(Pop3Strings.NotConnected);
				List<string> mechanisms = new List<string>();
				foreach (string capability in capabilities)
				{
					if (capability.StartsWith("SASL ", StringComparison.Ordinal)) mechanisms.AddRange(capability.Substring(5).Split(' '));
				}
				List<MailClientAuthenticationMethod> methods = MailAuthentication.GetMethods(mechanisms);
				if (timestamp != null) methods.Add(MailClientAuthenticationMethod.Apop);
				methods.Add(MailClientAuthenticationMethod.ClearText);
				return methods.ToArray();
			}
		}

		#region Transport callbacks

		internal void Trace(TraceEventType eventType, MailTraceCategory category, string message)
		{
			session.Trace(eventType, message);
		}

		internal void Trace(TraceEventType eventType, MailTraceCategory category, string message, byte[] data, int offset, int count)
		{
			session.Trace(eventType, message, data, offset, count);
		}

		/// <summary>True once the operation is aborted: the transport then checks before each wait, even while data keeps coming.</summary>
		internal bool IsAborted
		{
			get { return session.Aborted; }
		}

		/// <summary>
		/// Called by the transport while it waits: stops the operation when it was aborted or the
		/// server has been silent longer than the timeout.
		/// </summary>
		internal void CheckAbort()
		{
			if (session.Aborted) throw new Pop3Exception(Pop3Strings.OperationAborted, MailClientExceptionStatus.OperationAborted);
			if (session.TimedOut) throw new Pop3Exception(Pop3Strings.TimeoutExceeded, MailClientExceptionStatus.Timeout);
		}

		#endregion

		#region Session

		public void Connect(string serverName, int serverPort, SecurityMode security)
		{
			Run(0, delegate
			{
				if (connection != null) throw new InvalidOperationException(Pop3Strings.AlreadyConnected);
				this.serverName = serverName;
				try
				{
					connection = new Pop3Connection(this, null, serverName, serverPort);
				}
				catch (SocketException e)
				{
					throw new Pop3Exception(e, MailClientExceptionStatus.ConnectionFailed);
				}
				try
				{
					Greet(security);
				}
				catch
				{
					Close();
					throw;
				}
				OnProgress(new Pop3ProgressEventArgs(MailClientTransferState.Connected, 0, 0));
				return null;
			});
		}

		/// <summary>Reads the greeting (and its APOP timestamp), learns the capabilities, runs STLS for the explicit mode.</summary>
		private void Greet(SecurityMode security)
		{
			if (security == SecurityMode.Implicit) connection.UpgradeToSecure(TlsParameters());
			string greeting = CheckStatus(ReadStatus());
			int start = greeting.IndexOf('<'), end = greeting.IndexOf('>', start + 1);
			timestamp = start >= 0 && end > start ? greeting.Substring(start, end - start + 1) : null;
			Capabilities();

			if (security == SecurityMode.Explicit)
			{
				Execute("STLS");
				connection.UpgradeToSecure(TlsParameters());
				Capabilities();
			}
		}

		/// <summary>CAPA; a server without it offers nothing beyond USER/PASS.</summary>
		private void Capabilities()
		{
			capabilities.Clear();
			try
			{
				Execute("CAPA");
			}
			catch (Pop3Exception e) when (e.Status == MailClientExceptionStatus.ProtocolError)
			{
				return;
			}
			foreach (string line in ReadLines())
				capabilities.Add(line.ToUpperInvariant());
		}

		public void Authenticate(string userName, string password, MailClientAuthenticationMethod method)
		{
			Run(1, delegate
			{
				if (authenticated) throw new InvalidOperationException(Pop3Strings.AlreadyAuthenticated);
				if (userName == null || password == null) throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, Pop3Strings.CredentialsRequired, method));
				MailClientAuthenticationMethod[] supported = SupportedAuthenticationMethods;
				if (method == MailClientAuthenticationMethod.Auto)
					method = supported[0];
				else if (!Enum.IsDefined(typeof(MailClientAuthenticationMethod), method))
					throw new ArgumentException(Pop3Strings.UnknownAuthenticationMethod, "method");
				else if (Array.IndexOf(supported, method) < 0)
					throw new Pop3Exception(string.Format(CultureInfo.InvariantCulture, Pop3Strings.AuthenticationMethodNotSupported, method), MailClientExceptionStatus.ProtocolError);

				if (method == MailClientAuthenticationMethod.ClearText)
				{
					Execute("USER " + userName);
					Execute("PASS " + password);
				}
				else if (method == MailClientAuthenticationMethod.Apop)
				{
					Execute("APOP " + userName + " " + MailAuthentication.Apop(timestamp, password));
				}
				else
				{
					MailAuthentication sasl = new MailAuthentication(method, userName, password, "pop", serverName);
					Sasl(MailAuthentication.GetName(method), sasl.Next, Pop3Strings.BadDigestMd5Response);
				}
				authenticated = true;
				return null;
			});
		}

		/// <summary>Logs in with the method; every method needs a user name and password, so this fails for each of them.</summary>
		public void Authenticate(MailClientAuthenticationMethod method)
		{
			Authenticate(null, null, method);
		}

		/// <summary>
		/// Logs in through the system's security package (SSPI on Windows, GSSAPI elsewhere):
		/// NTLM (SASL NTLM), Kerberos (GSSAPI) or Negotiate (GSS-SPNEGO); Auto takes the first of
		/// Negotiate, Kerberos, NTLM that the server offers. Without a user name the credentials of
		/// the logged-on user are used. The target name defaults to "pop/" and the server name.
		/// </summary>
		public void Authenticate(SspiAuthenticationMethod method, string targetName, string userName, string password, string domain)
		{
			Run(1, delegate
			{
				if (authenticated) throw new InvalidOperationException(Pop3Strings.AlreadyAuthenticated);
				if (method == SspiAuthenticationMethod.Auto)
				{
					foreach (SspiAuthenticationMethod offered in new[] { SspiAuthenticationMethod.Negotiate, SspiAuthenticationMethod.Kerberos, SspiAuthenticationMethod.Ntlm })
					{
						if (capabilities.Exists(c => c.StartsWith("SASL ", StringComparison.Ordinal) && Array.IndexOf(c.Split(' '), MailSspiAuthentication.GetName(offered)) > 0))
						{
							method = offered;
							break;
						}
					}
					if (method == SspiAuthenticationMethod.Auto) throw new Pop3Exception(string.Format(CultureInfo.InvariantCulture, Pop3Strings.AuthenticationMethodNotSupported, method), MailClientExceptionStatus.ProtocolError);
				}
				MailSspiAuthentication sspi = new MailSspiAuthentication(method, targetName ?? "pop/" + serverName, userName, password, domain);
				Sasl(MailSspiAuthentication.GetName(method), sspi.Next, null);
				authenticated = true;
				return null;
			});
		}

		/// <summary>
		/// AUTH: answers each "+ challenge" of the server with next(challenge) until it accepts or
		/// refuses. When next gives null (or throws) the exchange is cancelled with "*"; a null
		/// answer then fails with badChallenge.
		/// </summary>
		private void Sasl(string mechanism, Func<string, string> next, string badChallenge)
		{
			Send("AUTH " + mechanism);
			string reply;
			while ((reply = ReadStatus()).StartsWith("+ ", StringComparison.Ordinal) || reply == "+")
			{
				string answer;
				try
				{
					answer = next(reply.Substring(1).Trim());
				}
				catch
				{
					Send("*");
					ReadStatus();
					throw;
				}
				Send(answer ?? "*");
				if (answer == null)
				{
					ReadStatus();
					throw new Pop3Exception(badChallenge, MailClientExceptionStatus.ProtocolError);
				}
			}
			CheckStatus(reply);
		}

		/// <summary>
		/// Ends the session. With commit the deletions take effect (QUIT); without, they are undone
		/// first (RSET, QUIT). The connection is closed either way.
		/// </summary>
		public void Disconnect(bool commit)
		{
			Run(1, delegate
			{
				try
				{
					if (!commit && authenticated) Execute("RSET");
					Execute("QUIT");
				}
				finally
				{
					Close();
				}
				return null;
			});
		}

		/// <summary>
		/// Stops the running operation at the transport's next check; the operation fails with
		/// status OperationAborted and the connection is closed.
		/// </summary>
		public void Abort()
		{
			session.Abort();
		}

		public void Dispose()
		{
			if (disposed) return;
			disposed = true;
			session.Abort();
			if (!session.IsBusy) Close();
		}

		#endregion

		#region Mailbox

		/// <summary>The number of messages and their total size (STAT).</summary>
		public Pop3MailboxInfo GetMailboxInfo()
		{
			return (Pop3MailboxInfo) Run(2, delegate
			{
				int count;
				long size;
				Pop3ResponseParser.ParseNumberAndSize(Execute("STAT"), out count, out size);
				return new Pop3MailboxInfo(size, count);
			});
		}

		/// <summary>
		/// All messages with the parts asked for: sequence numbers and sizes (LIST), unique IDs
		/// (UIDL) and headers (TOP n 0); <see cref="MessageListProgress"/> tells each one.
		/// </summary>
		public Pop3MessageCollection ListMessages(Pop3EnvelopeParts parts)
		{
			if (parts == Pop3EnvelopeParts.None) throw new ArgumentException(Pop3Strings.NoFieldsSpecified, "parts");
			return (Pop3MessageCollection) Run(2, delegate
			{
				List<KeyValuePair<int, long>> list = new List<KeyValuePair<int, long>>();
				Execute("LIST");
				foreach (string line in ReadLines())
				{
					int number;
					long size;
					Pop3ResponseParser.ParseNumberAndSize(line, out number, out size);
					list.Add(new KeyValuePair<int, long>(number, size));
				}
				Dictionary<int, string> uniqueIds = (parts & Pop3EnvelopeParts.UniqueId) != 0 ? UniqueIds(null) : null;

				Pop3MessageCollection messages = new Pop3MessageCollection();
				foreach (KeyValuePair<int, long> item in list)
				{
					string uniqueId = null;
					if (uniqueIds != null) uniqueIds.TryGetValue(item.Key, out uniqueId);
					Pop3Message message = (parts & Pop3EnvelopeParts.Headers) != 0 ? WithHeaders(item.Key, uniqueId, item.Value) : new Pop3Message(item.Key, uniqueId, item.Value);
					message.ClearUnrequestedParts(parts);
					messages.AddMessage(message, false);
					EventHandler<Pop3MessageListProgressEventArgs> handler = MessageListProgress;
					if (handler != null) handler(this, new Pop3MessageListProgressEventArgs(list.Count, messages.Count));
				}
				return messages;
			});
		}

		/// <summary>One message with the parts asked for.</summary>
		public Pop3Message DownloadPop3Message(int sequenceNumber, Pop3EnvelopeParts parts)
		{
			CheckNumber(sequenceNumber);
			if (parts == Pop3EnvelopeParts.None) throw new ArgumentException(Pop3Strings.NoFieldsSpecified, "parts");
			return (Pop3Message) Run(2, delegate
			{
				long size = 0;
				if ((parts & Pop3EnvelopeParts.Size) != 0)
				{
					int number;
					Pop3ResponseParser.ParseNumberAndSize(Execute("LIST " + Number(sequenceNumber)), out number, out size);
					if (number != sequenceNumber) throw new Pop3Exception(Pop3Strings.MessageNumberMismatch, MailClientExceptionStatus.InvalidResponse);
				}
				string uniqueId = null;
				if ((parts & Pop3EnvelopeParts.UniqueId) != 0) UniqueIds(sequenceNumber).TryGetValue(sequenceNumber, out uniqueId);
				Pop3Message message = (parts & Pop3EnvelopeParts.Headers) != 0 ? WithHeaders(sequenceNumber, uniqueId, size) : new Pop3Message(sequenceNumber, uniqueId, size);
				message.ClearUnrequestedParts(parts);
				return message;
			});
		}

		/// <summary>The sequence number of the message with the unique ID, or -1 when there is none.</summary>
		public int GetSequenceNumber(string uniqueId)
		{
			if (uniqueId == null) throw new ArgumentNullException("uniqueId");
			return (int) Run(2, delegate
			{
				foreach (KeyValuePair<int, string> item in UniqueIds(null))
				{
					if (item.Value == uniqueId) return item.Key;
				}
				return -1;
			});
		}

		/// <summary>Writes the whole message (RETR) to the stream; returns its length.</summary>
		public long DownloadMessage(int sequenceNumber, Stream output)
		{
			CheckNumber(sequenceNumber);
			CheckOutput(output);
			return (long) Run(2, delegate { return Download("RETR " + Number(sequenceNumber), output); });
		}

		public long DownloadMessage(int sequenceNumber, string localPath)
		{
			CheckNumber(sequenceNumber);
			if (localPath == null) throw new ArgumentNullException("localPath");
			return (long) Run(2, delegate
			{
				Stream output;
				try
				{
					output = File.Create(localPath);
				}
				catch (Exception e) when (e is UnauthorizedAccessException || e is NotSupportedException || e is DirectoryNotFoundException)
				{
					throw new ArgumentException(Pop3Strings.InvalidLocalPath, "localPath", e);
				}
				using (output)
					return Download("RETR " + Number(sequenceNumber), output);
			});
		}

		/// <summary>Writes the message's header block (TOP n 0) to the stream; returns its length.</summary>
		public long DownloadMessageHeaders(int sequenceNumber, Stream output)
		{
			CheckNumber(sequenceNumber);
			CheckOutput(output);
			return (long) Run(2, delegate { return Download("TOP " + Number(sequenceNumber) + " 0", output); });
		}

		/// <summary>The message read as a <see cref="MailMessage"/>.</summary>
		public MailMessage DownloadMailMessage(int sequenceNumber)
		{
			CheckNumber(sequenceNumber);
			return (MailMessage) Run(2, delegate
			{
				MemoryStream data = new MemoryStream();
				Download("RETR " + Number(sequenceNumber), data);
				data.Position = 0;
				MailMessage message = new MailMessage();
				message.Load(data);
				return message;
			});
		}

		/// <summary>Marks the message deleted; it goes when the session ends by <see cref="Disconnect"/>(true).</summary>
		public void Delete(int sequenceNumber)
		{
			CheckNumber(sequenceNumber);
			Run(2, delegate
			{
				Execute("DELE " + Number(sequenceNumber));
				return null;
			});
		}

		/// <summary>Unmarks every message marked deleted in this session (RSET).</summary>
		public void Undelete()
		{
			Run(2, delegate
			{
				Execute("RSET");
				return null;
			});
		}

		#endregion

		#region Raw commands

		/// <summary>
		/// Sends a command line as it is; <see cref="ReadResponse"/> then reads its response, a
		/// multi-line one (its data after the status line) when multiline is set.
		/// </summary>
		public void SendCommand(string command, bool multiline)
		{
			if (command == null) throw new ArgumentNullException("command");
			Run(1, delegate
			{
				Send(command);
				pendingResponse = multiline;
				return null;
			});
		}

		/// <summary>
		/// The response to the command <see cref="SendCommand"/> sent: its status line, and for a
		/// multi-line response that succeeded the data lines (dot-stuffing undone, without the
		/// final ".") after a CRLF each.
		/// </summary>
		public string ReadResponse()
		{
			return (string) Run(1, delegate
			{
				if (pendingResponse == null) throw new InvalidOperationException(Pop3Strings.NotAwaitingResponse);
				bool multiline = pendingResponse.Value;
				pendingResponse = null;
				string status = ReadStatus();
				if (!multiline || !status.StartsWith("+OK", StringComparison.Ordinal)) return status;
				MemoryStream data = new MemoryStream();
				ReadData(data, false);
				return status + "\r\n" + Encoding.GetString(data.GetBuffer(), 0, (int) data.Length);
			});
		}

		#endregion

		#region Operations

		/// <summary>
		/// Runs one operation: one at a time; state 1 needs a connection, 2 a login. A failure that
		/// leaves the session unknown (abort, timeout, socket error, closed connection, bad
		/// response) closes it.
		/// </summary>
		private object Run(int state, Func<object> operation)
		{
			if (disposed) throw new ObjectDisposedException(GetType().Name, Pop3Strings.ObjectDisposed);
			if (!session.Begin()) throw new InvalidOperationException(Pop3Strings.OperationPending);
			try
			{
				if (state >= 1 && connection == null) throw new InvalidOperationException(Pop3Strings.NotConnected);
				if (state >= 2 && !authenticated) throw new InvalidOperationException(Pop3Strings.NotLoggedIn);
				return operation();
			}
			catch (Exception) when (disposed)
			{
				Close();
				throw new ObjectDisposedException(GetType().Name, Pop3Strings.DisposedDuringOperation);
			}
			catch (SocketException e)
			{
				Close();
				throw new Pop3Exception(e, MailClientExceptionStatus.SocketError);
			}
			catch (Pop3Exception e) when (e.Status != MailClientExceptionStatus.ProtocolError)
			{
				Close();
				throw;
			}
			catch (IOException)
			{
				Close();
				throw;
			}
			finally
			{
				session.End();
			}
		}

		private void Close()
		{
			if (connection != null) connection.Close();
			connection = null;
			authenticated = false;
			pendingResponse = null;
			capabilities.Clear();
		}

		private TlsParameters TlsParameters()
		{
			return new TlsParameters { TargetHost = serverName, ValidateCertificate = ServerCertificateValidationCallback };
		}

		private void Send(string command)
		{
			if (pendingResponse != null) throw new InvalidOperationException(Pop3Strings.PreviousResponseNotReceived);
			session.Touch();
			connection.Send(Encoding.GetBytes(command + "\r\n"));
		}

		/// <summary>Sends a command and reads its status line; returns the text after "+OK", a "-ERR" fails with the server's text.</summary>
		private string Execute(string command)
		{
			Send(command);
			return CheckStatus(ReadStatus());
		}

		private string ReadStatus()
		{
			session.Touch();
			int received;
			return connection.ReadLine(out received);
		}

		private static string CheckStatus(string status)
		{
			if (status.StartsWith("+OK", StringComparison.Ordinal)) return status.Substring(3).TrimStart();
			if (status.StartsWith("-ERR", StringComparison.Ordinal))
			{
				string text = status.Substring(4).Trim();
				throw new Pop3Exception(text.Length == 0 ? Pop3Strings.UnclassifiableError : text, MailClientExceptionStatus.ProtocolError);
			}
			throw new Pop3Exception(Pop3Strings.InvalidResponse, MailClientExceptionStatus.InvalidResponse);
		}

		/// <summary>Reads the data of a multi-line response up to the final "." into the stream, dot-stuffing undone; returns its length.</summary>
		private long ReadData(Stream output, bool progress)
		{
			DotUnstuffingStream reader = new DotUnstuffingStream(output);
			while (!reader.TerminatorFound)
			{
				session.Touch();
				int count = connection.ReadData(reader, false);
				if (progress) OnProgress(new Pop3ProgressEventArgs(MailClientTransferState.Receiving, reader.BytesWritten, count));
			}
			return reader.BytesWritten;
		}

		/// <summary>The lines of a multi-line response.</summary>
		private List<string> ReadLines()
		{
			MemoryStream data = new MemoryStream();
			ReadData(data, false);
			List<string> lines = new List<string>(Encoding.GetString(data.GetBuffer(), 0, (int) data.Length).Split(new[] { "\r\n" }, StringSplitOptions.None));
			lines.RemoveAt(lines.Count - 1);
			return lines;
		}

		private long Download(string command, Stream output)
		{
			Execute(command);
			return ReadData(output, true);
		}

		/// <summary>Unique IDs by sequence number (UIDL, or UIDL n for one message).</summary>
		private Dictionary<int, string> UniqueIds(int? sequenceNumber)
		{
			Dictionary<int, string> result = new Dictionary<int, string>();
			int number;
			string uniqueId;
			if (sequenceNumber != null)
			{
				Pop3ResponseParser.ParseNumberAndUniqueId(Execute("UIDL " + Number(sequenceNumber.Value)), out number, out uniqueId);
				if (number != sequenceNumber.Value) throw new Pop3Exception(Pop3Strings.MessageNumberMismatch, MailClientExceptionStatus.InvalidResponse);
				result[number] = uniqueId;
				return result;
			}
			Execute("UIDL");
			foreach (string line in ReadLines())
			{
				Pop3ResponseParser.ParseNumberAndUniqueId(line, out number, out uniqueId);
				result[number] = uniqueId;
			}
			return result;
		}

		/// <summary>A message with its header block (TOP n 0) parsed; a block that can't be parsed is kept as the parsing error.</summary>
		private Pop3Message WithHeaders(int sequenceNumber, string uniqueId, long size)
		{
			MemoryStream data = new MemoryStream();
			Download("TOP " + Number(sequenceNumber) + " 0", data);
			data.Position = 0;
			MimeMessage envelope = new MimeMessage { LoadOptions = MimeLoadOptions.DoNotSplitParts };
			try
			{
				envelope.Load(data);
			}
			catch (Exception e)
			{
				return new Pop3Message(sequenceNumber, uniqueId, size, null, e);
			}
			return new Pop3Message(sequenceNumber, uniqueId, size, envelope, null);
		}

		private void OnProgress(Pop3ProgressEventArgs e)
		{
			EventHandler<Pop3ProgressEventArgs> handler = Progress;
			if (handler != null) handler(this, e);
		}

		private static string Number(int sequenceNumber)
		{
			return sequenceNumber.ToString(CultureInfo.InvariantCulture);
		}

		private static void CheckNumber(int sequenceNumber)
		{
			if (sequenceNumber <= 0 || sequenceNumber == int.MaxValue) throw new ArgumentOutOfRangeException("sequenceNumber", sequenceNumber, Pop3Strings.SequenceNumberOutOfRange);
		}

		private static void CheckOutput(Stream output)
		{
			if (output == null) throw new ArgumentNullException("output");
			if (!output.CanWrite) throw new ArgumentException(Pop3Strings.StreamNotWritable, "output");
		}

		#endregion
	}
}

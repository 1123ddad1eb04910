using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;
using Quatezo.Mail;

namespace Quatezo.Net.Mail
{
	/// <summary>
	/// SMTP client: connects (plain, STARTTLS or implicit TLS), authenticates, sends messages
	/// (MAIL, RCPT, DATA) with a <see cref="RejectedRecipient"/> event for each recipient the
	/// server refuses and <see cref="TransferProgress"/> while the data goes, verifies addresses
	/// (VRFY) and starts remote queues (ETRN). One operation runs at a time; <see cref="Abort"/>
	/// and <see cref="Timeout"/> stop one that waits for the server.
	/// </summary>
	public class SmtpClient : IDisposable
	{
		private readonly MailClientSession session;
		private SmtpConnection connection;
		private string serverName;
		/// <summary>The EHLO keywords and parameters the server offers, upper case.</summary>
		private readonly List<string> extensions = new List<string>();
		private bool authenticated;
		private bool disposed;
		private IProxySocketFactory proxy;
		private SmtpSendFlags sendFlags;

		public SmtpClient()
		{
			session = new MailClientSession(this, "SMTP");
		}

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

		/// <summary>
		/// Raised for each recipient the server refuses while sending; unless a handler sets
		/// <see cref="SmtpRejectedRecipientEventArgs.Ignore"/>, the message is not sent and Send
		/// fails with the server's reply.
		/// </summary>
		public event EventHandler<SmtpRejectedRecipientEventArgs> RejectedRecipient;

		/// <summary>Raised as the message data goes to the server.</summary>
		public event EventHandler<SmtpProgressEventArgs> TransferProgress;

		#region Transport callbacks

		internal void Trace(TraceEventType eventType, MailTraceCategory category, string message)
		{
			session.Trace(eventType, message);
		}

		internal void Trace(TraceEventType eventType, MailTraceCategory category, string message, byte[] data, int offset, int count)
		{
			session.Trace(eventType, message, data, offset, count);
		}

		/// <summary>Each line of a server reply, as the transport reads it.</summary>
		internal void TraceResponseLine(string line)
		{
			session.Trace(TraceEventType.Verbose, "Response: " + line);
		}

		/// <summary>
		/// Called by the transport while it waits: stops the operation when it was aborted or the
		/// server has been silent longer than the timeout.
		/// </summary>
		internal void CheckAbort()
		{
			if (session.Aborted) throw new SmtpException("The operation was aborted.", MailClientExceptionStatus.OperationAborted);
			if (session.TimedOut) throw new SmtpException("The operation has timed out.", MailClientExceptionStatus.Timeout);
		}

		#endregion

		#region Session

		public void Connect(string serverName, int serverPort, SecurityMode security)
		{
			if (serverName == null) throw new ArgumentNullException("serverName");
			Run(false, delegate
			{
				if (connection != null) throw new InvalidOperationException("Already connected.");
				this.serverName = serverName;
				try
				{
					connection = new SmtpConnection(this, proxy, serverName, serverPort);
				}
				catch (SocketException e)
				{
					throw new SmtpException(e, MailClientExceptionStatus.ConnectionFailed);
				}
				try
				{
					if (security == SecurityMode.Implicit) connection.UpgradeToSecure(TlsParameters());
					Expect(Read(), 220);
					Hello();
					if (security == SecurityMode.Explicit)
					{
						Expect(Execute("STARTTLS"), 220);
						connection.UpgradeToSecure(TlsParameters());
						Hello();
					}
				}
				catch
				{
					Close();
					throw;
				}
				return null;
			});
		}

		/// <summary>Logs in with SMTP AUTH; Auto takes the strongest method the server offers.</summary>
		public void Authenticate(string userName, string password, MailClientAuthenticationMethod method)
		{
			if (userName == null || password == null) throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "The {0} authentication method needs a user name and a password.", method));
			Run(true, delegate
			{
				if (authenticated) throw new InvalidOperationException("Already authenticated.");
				List<MailClientAuthenticationMethod> supported = MailAuthentication.GetMethods(Mechanisms());
				if (method == MailClientAuthenticationMethod.Auto)
				{
					if (supported.Count == 0) throw new SmtpException("The server offers no supported authentication method.", MailClientExceptionStatus.ProtocolError);
					method = supported[0];
				}
				else if (!supported.Contains(method))
				{
					throw new SmtpException(string.Format(CultureInfo.InvariantCulture, "The server does not offer the {0} authentication method.", method), MailClientExceptionStatus.ProtocolError);
				}

				MailAuthentication sasl = new MailAuthentication(method, userName, password, "smtp", serverName);
				Sasl(MailAuthentication.GetName(method), sasl.Next);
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
		/// the logged-on user are used. The target name defaults to "smtp/" and the server name.
		/// </summary>
		public void Authenticate(SspiAuthenticationMethod method, string targetName, string userName, string password, string domain)
		{
			Run(true, delegate
			{
				if (authenticated) throw new InvalidOperationException("Already authenticated.");
				if (method == SspiAuthenticationMethod.Auto)
				{
					List<string> mechanisms = Mechanisms();
					foreach (SspiAuthenticationMethod offered in new[] { SspiAuthenticationMethod.Negotiate, SspiAuthenticationMethod.Kerberos, SspiAuthenticationMethod.Ntlm })
					{
						if (mechanisms.Contains(MailSspiAuthentication.GetName(offered)))
						{
							method = offered;
							break;
						}
					}
					if (method == SspiAuthenticationMethod.Auto) throw new SmtpException("The server offers no supported authentication method.", MailClientExceptionStatus.ProtocolError);
				}
				MailSspiAuthentication sspi = new MailSspiAuthentication(method, targetName ?? "smtp/" + serverName, userName, password, domain);
				Sasl(MailSspiAuthentication.GetName(method), sspi.Next);
				authenticated = true;
				return null;
			});
		}

		/// <summary>Ends the session (QUIT) and closes the connection.</summary>
		public void Disconnect()
		{
			Run(true, delegate
			{
				try
				{
					Expect(Execute("QUIT"), 221);
				}
				finally
				{
					Close();
				}
				return null;
			});
		}

		/// <summary>
		/// Stops the running operation at the transport's next check (within a second while it
		/// waits for the server); the operation fails with status OperationAborted and the
		/// connection is closed.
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

		#region Commands

		/// <summary>Sends a command line as it is; <see cref="ReadResponse"/> reads the reply.</summary>
		public void SendCommand(string command)
		{
			if (command == null) throw new ArgumentNullException("command");
			Run(true, delegate
			{
				Write(command + "\r\n");
				return null;
			});
		}

		public SmtpResponse ReadResponse()
		{
			return (SmtpResponse) Run(true, delegate { return Read().Clone(); });
		}

		/// <summary>Keeps the session open (NOOP).</summary>
		public void KeepAlive()
		{
			Run(true, delegate
			{
				Expect(Execute("NOOP"), 250);
				return null;
			});
		}

		/// <summary>
		/// Asks the server whether it knows the address (VRFY): true when it does or will accept
		/// mail for it, false when it says there is no such mailbox.
		/// </summary>
		public bool Verify(string address)
		{
			if (address == null) throw new ArgumentNullException("address");
			return (bool) Run(true, delegate
			{
				SmtpResponse response = Execute("VRFY " + address);
				if (response.Code == 550 || response.Code == 551 || response.Code == 553) return false;
				Expect(response, 250, 251, 252);
				return true;
			});
		}

		/// <summary>Asks the server to send the mail it queues for the node (ETRN, RFC 1985).</summary>
		public void EnhancedTurn(string node)
		{
			if (node == null) throw new ArgumentNullException("node");
			Run(true, delegate
			{
				Expect(Execute("ETRN " + node), 250, 251, 252, 253);
				return null;
			});
		}

		#endregion

		#region Sending

		/// <summary>
		/// Sends the message from its Sender (else its first From address) to its To, CC and Bcc
		/// recipients.
		/// </summary>
		public void Send(MailMessage mail)
		{
			if (mail == null) throw new ArgumentNullException("mail");
			MailAddress sender = mail.Sender ?? (mail.From.Count > 0 ? mail.From[0] : null);
			Send(mail, sender == null ? null : sender.Address, Recipients(mail.To, mail.CC, mail.Bcc));
		}

		/// <summary>
		/// Sends the message with another envelope: the sender address and the recipients (an
		/// address list, "a@example.com, B &lt;b@example.com&gt;").
		/// </summary>
		public void Send(MailMessage mail, string sender, string recipients)
		{
			if (mail == null) throw new ArgumentNullException("mail");
			if (recipients == null) throw new ArgumentNullException("recipients");
			Send(mail, Address(sender), Recipients(MailAddressCollection.Parse(recipients)));
		}

		/// <summary>Sends a text message.</summary>
		public void Send(string from, string to, string subject, string body)
		{
			if (from == null) throw new ArgumentNullException("from");
			if (to == null) throw new ArgumentNullException("to");
			MailMessage mail = new MailMessage();
			mail.From = from;
			mail.To = to;
			mail.Subject = subject;
			mail.BodyText = body;
			Send(mail);
		}

		/// <summary>Sends a message file as it is, to the recipients its header names.</summary>
		public void Send(string fileName)
		{
			if (fileName == null) throw new ArgumentNullException("fileName");
			using (FileStream file = File.OpenRead(fileName))
				Send(file);
		}

		/// <summary>
		/// Sends a message read from the stream as it is, from its Sender (else its first From
		/// address) to the To, Cc and Bcc recipients its header names.
		/// </summary>
		public void Send(Stream message)
		{
			if (message == null) throw new ArgumentNullException("message");
			MemoryStream data = new MemoryStream();
			message.CopyTo(data);
			MimeMessage header = new MimeMessage { LoadOptions = MimeLoadOptions.DoNotSplitParts };
			header.Load(new MemoryStream(data.GetBuffer(), 0, (int) data.Length));
			MailAddress sender = header.Sender ?? (header.From.Count > 0 ? header.From[0] : null);
			data.Position = 0;
			Send(data, sender == null ? null : sender.Address, Recipients(header.To, header.CC, header.Bcc));
		}

		/// <summary>
		/// Sends the message as the options say: written as a file into the pickup directory
		/// when one is set, else through a session with the options' server (logged in when they
		/// name a user), from the options' From address when set.
		/// </summary>
		public static void Send(MailMessage mail, SmtpSendOptions options)
		{
			if (mail == null) throw new ArgumentNullException("mail");
			if (options == null) throw new ArgumentNullException("options");
			if (options.PickupDirectoryPath != null)
			{
				if (!Directory.Exists(options.PickupDirectoryPath))
					throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, MailStrings.PickupDirectoryNotFound, options.PickupDirectoryPath));
				mail.Save(Path.Combine(options.PickupDirectoryPath, Guid.NewGuid().ToString("N") + ".eml"));
				return;
			}
			if (options.UseIisPickupDirectory) throw new InvalidOperationException(MailStrings.CannotDeterminePickupDirectory);
			if (options.ServerName == null) throw new InvalidOperationException(MailStrings.ServerTypeNotSpecified);

			using (SmtpClient client = new SmtpClient())
			{
				client.proxy = options.Proxy;
				client.sendFlags = options.SendFlags;
				client.Connect(options.ServerName, options.ServerPort, options.Security);
				if (options.UseDefaultCredentials)
					client.Authenticate(SspiAuthenticationMethod.Auto, null, null, null, null);
				else if (options.UserName != null)
					client.Authenticate(options.UserName, options.Password ?? "", options.AuthenticationMethod);
				if (options.From != null)
					client.Send(mail, Address(options.From), Recipients(mail.To, mail.CC, mail.Bcc));
				else
					client.Send(mail);
				client.Disconnect();
			}
		}

		private void Send(MailMessage mail, string sender, List<string> recipients)
		{
			MemoryStream data = new MemoryStream();
			mail.Save(data);
			data.Position = 0;
			Send(data, sender, recipients);
		}

		private void Send(Stream data, string sender, List<string> recipients)
		{
			if (string.IsNullOrEmpty(sender) && (sendFlags & SmtpSendFlags.AllowNullSender) == 0) throw new ArgumentException("The sender is not specified.", "sender");
			if (recipients.Count == 0) throw new ArgumentException("No recipient is specified.", "recipients");
			Run(true, delegate
			{
				Expect(Execute("MAIL FROM:<" + sender + ">"), 250);
				int accepted = 0;
				foreach (string recipient in recipients)
				{
					SmtpResponse response = Execute("RCPT TO:<" + recipient + ">");
					if (response.Code == 250 || response.Code == 251)
					{
						accepted++;
						continue;
					}
					SmtpRejectedRecipientEventArgs e = new SmtpRejectedRecipientEventArgs(recipient, response.Clone(), false);
					EventHandler<SmtpRejectedRecipientEventArgs> handler = RejectedRecipient;
					if (handler != null) handler(this, e);
					if (!e.Ignore)
					{
						Execute("RSET");
						throw new SmtpException(e.Response.RawResponse, MailClientExceptionStatus.ProtocolError);
					}
				}
				if (accepted == 0)
				{
					Execute("RSET");
					throw new SmtpException("The server has refused all recipients.", MailClientExceptionStatus.ProtocolError);
				}
				Expect(Execute("DATA"), 354);
				WriteData(data);
				Expect(Read(), 250);
				return null;
			});
		}

		/// <summary>
		/// Sends the message data, dot-stuffed, and the final dot line; in chunks with a progress
		/// event each, or all at once when sending with no buffer.
		/// </summary>
		private void WriteData(Stream data)
		{
			long length = data.Length - data.Position;
			DotStuffingReader reader = new DotStuffingReader(data, true);
			// Dot-stuffing adds at most one byte to each line of at least two.
			byte[] buffer = new byte[(sendFlags & SmtpSendFlags.SendWithNoBuffer) != 0 ? length * 2 + 1 : 4096];
			long sent = 0;
			int count;
			while ((count = reader.Read(buffer, 0, buffer.Length)) > 0)
			{
				session.Touch();
				connection.Send(buffer, 0, count);
				sent += count;
				EventHandler<SmtpProgressEventArgs> handler = TransferProgress;
				if (handler != null) handler(this, new SmtpProgressEventArgs(MailClientTransferState.Sending, length, sent, count));
			}
			Write(reader.MissingFinalLineBreak ? "\r\n.\r\n" : ".\r\n");
		}

		/// <summary>The address of an address text ("B &lt;b@example.com&gt;"), or null.</summary>
		private static string Address(string text)
		{
			if (string.IsNullOrEmpty(text)) return null;
			MailAddressCollection addresses = MailAddressCollection.Parse(text);
			return addresses.Count == 0 ? text : addresses[0].Address;
		}

		/// <summary>The addresses of the lists, each once.</summary>
		private static List<string> Recipients(params MailAddressCollection[] lists)
		{
			List<string> recipients = new List<string>();
			foreach (MailAddressCollection list in lists)
			{
				foreach (MailAddress address in list)
				{
					if (!string.IsNullOrEmpty(address.Address) && !recipients.Exists(r => string.Equals(r, address.Address, StringComparison.OrdinalIgnoreCase)))
						recipients.Add(address.Address);
				}
			}
			return recipients;
		}

		#endregion

		#region Operations

		/// <summary>
		/// Runs one operation, one at a time, connected when asked. A failure that leaves the
		/// session unknown (abort, timeout, socket error, closed connection) closes it.
		/// </summary>
		private object Run(bool connected, Func<object> operation)
		{
			if (disposed) throw new ObjectDisposedException(GetType().Name);
			if (!session.Begin()) throw new InvalidOperationException("Another operation is pending.");
			try
			{
				if (connected && connection == null) throw new InvalidOperationException("Not connected.");
				return operation();
			}
			catch (SocketException e)
			{
				Close();
				throw new SmtpException(e, MailClientExceptionStatus.SocketError);
			}
			catch (SmtpException e) when (e.Status != MailClientExceptionStatus.ProtocolError)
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
			extensions.Clear();
		}

		private TlsParameters TlsParameters()
		{
			return new TlsParameters { TargetHost = serverName, ValidateCertificate = ServerCertificateValidationCallback };
		}

		/// <summary>EHLO, learning the extensions; HELO when the server knows no EHLO.</summary>
		private void Hello()
		{
			string name = Dns.GetHostName();
			extensions.Clear();
			SmtpResponse response = Execute("EHLO " + name);
			if (response.Code != 250)
			{
				Expect(Execute("HELO " + name), 250);
				return;
			}
			string[] lines = response.Description.Split('\n');
			for (int i = 1; i < lines.Length; i++)
				extensions.Add(lines[i].Trim().ToUpperInvariant());
		}

		/// <summary>The SASL mechanisms of the server's AUTH extension.</summary>
		private List<string> Mechanisms()
		{
			List<string> mechanisms = new List<string>();
			foreach (string extension in extensions)
			{
				if (extension.StartsWith("AUTH ", StringComparison.Ordinal) || extension.StartsWith("AUTH=", StringComparison.Ordinal))
					mechanisms.AddRange(extension.Substring(5).Split(' '));
			}
			return mechanisms;
		}

		/// <summary>
		/// AUTH: answers each 334 challenge of the server with next(challenge) until it accepts or
		/// refuses. When next gives null the exchange is cancelled with "*"; when it throws, too,
		/// and what it threw goes on.
		/// </summary>
		private void Sasl(string mechanism, Func<string, string> next)
		{
			SmtpResponse response = Execute("AUTH " + mechanism);
			while (response.Code == 334)
			{
				string answer;
				try
				{
					answer = next(response.Description);
				}
				catch
				{
					Execute("*");
					throw;
				}
				response = Execute(answer ?? "*");
			}
			Expect(response, 235);
		}

		/// <summary>Sends a command and reads the reply (the transport's, valid until the next read).</summary>
		private SmtpResponse Execute(string command)
		{
			Write(command + "\r\n");
			return Read();
		}

		private void Write(string text)
		{
			byte[] data = Encoding.GetBytes(text);
			session.Touch();
			connection.Send(data, 0, data.Length);
		}

		private SmtpResponse Read()
		{
			session.Touch();
			SmtpResponse response;
			while ((response = connection.ReadResponse()) == null)
				CheckAbort();
			return response;
		}

		/// <summary>Fails with the server's reply unless its code is one of those expected.</summary>
		private static void Expect(SmtpResponse response, params int[] codes)
		{
			if (Array.IndexOf(codes, response.Code) < 0)
				throw new SmtpException(response.RawResponse, MailClientExceptionStatus.ProtocolError);
		}

		#endregion
	}
}

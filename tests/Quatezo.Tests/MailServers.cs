using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Quatezo.Tests
{
	// The mail tests' peers, started once a run and stopped at its end: Dovecot (IMAP, POP3, LMTP; MailServers.Dovecot.cs)
	// and Postfix (SMTP with AUTH through Dovecot, delivering into it by LMTP; MailServers.Postfix.cs), each from a private
	// configuration in one temporary folder, on 127.0.0.1 and free ports. Needs root, as CI runs. A test class joins with
	// [Collection(MailServers.Collection)] and takes a MailServers in its constructor.
	//
	// Settings. With QUATEZO_MAIL_HOST set, no server starts and the tests use that host and the variables below (ports
	// default to 143, 993, 110, 995, 587, 465, 24). Without it the fixture's own servers use the ports, domain and users
	// these variables name, else free ports, example.test and its own two users.
	//   QUATEZO_MAIL_HOST
	//   QUATEZO_IMAP_PORT, QUATEZO_IMAPS_PORT    IMAP with STARTTLS; IMAP over TLS
	//   QUATEZO_POP3_PORT, QUATEZO_POP3S_PORT    POP3 with STLS; POP3 over TLS
	//   QUATEZO_SMTP_PORT, QUATEZO_SMTPS_PORT    SMTP with STARTTLS; SMTP over TLS
	//   QUATEZO_LMTP_PORT                        LMTP, for Deliver
	//   QUATEZO_MAIL_DOMAIN                      the users' mail domain
	//   QUATEZO_MAIL_USER, QUATEZO_MAIL_PASSWORD, QUATEZO_MAIL_USER2, QUATEZO_MAIL_PASSWORD2
	//   QUATEZO_MAIL_CERT                        the servers' certificate (PEM); own servers: made by openssl at start
	//   QUATEZO_MAIL_DIR                         the folder of the users' maildirs, <dir>/<user> (Messages, Clear)
	public sealed partial class MailServers : IDisposable
	{
		public const string Collection = "Mail";

		public string Host { get; } = Setting("MAIL_HOST") ?? "127.0.0.1";
		public int ImapPort { get; }
		public int ImapsPort { get; }
		public int Pop3Port { get; }
		public int Pop3sPort { get; }
		public int SmtpPort { get; }
		public int SmtpsPort { get; }
		public int LmtpPort { get; }
		public string Domain { get; } = Setting("MAIL_DOMAIN") ?? "example.test";
		public string User { get; } = Setting("MAIL_USER") ?? "alice";
		public string Password { get; } = Setting("MAIL_PASSWORD") ?? "alice-secret";
		public string User2 { get; } = Setting("MAIL_USER2") ?? "bob";
		public string Password2 { get; } = Setting("MAIL_PASSWORD2") ?? "bob-secret";
		public string CertificateFile { get; } = Setting("MAIL_CERT");
		public string MailDir { get; } = Setting("MAIL_DIR");

		// A recipient in the users' domain that the SMTP server refuses.
		public string UnknownAddress => Address("nobody-here");

		private readonly string _dir;
		private readonly StringBuilder _errors = new StringBuilder();
		private Process _dovecot, _postfix;

		public MailServers()
		{
			bool own = Setting("MAIL_HOST") == null;
			int[] ports = own ? FreePorts(7) : new[] { 143, 993, 110, 995, 587, 465, 24 };
			ImapPort = Port("IMAP_PORT", ports[0]);
			ImapsPort = Port("IMAPS_PORT", ports[1]);
			Pop3Port = Port("POP3_PORT", ports[2]);
			Pop3sPort = Port("POP3S_PORT", ports[3]);
			SmtpPort = Port("SMTP_PORT", ports[4]);
			SmtpsPort = Port("SMTPS_PORT", ports[5]);
			LmtpPort = Port("LMTP_PORT", ports[6]);
			if (!own)
				return;

			_dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "mail-" + Guid.NewGuid().ToString("N").Substring(0, 8))).FullName;
			CertificateFile = Path.Combine(_dir, "cert.pem");
			MailDir = Path.Combine(_dir, "mail");
			try
			{
				Run("openssl", $"req -x509 -newkey rsa:2048 -nodes -days 2 -subj /CN=localhost -keyout {_dir}/key.pem -out {CertificateFile}");
				_dovecot = StartDovecot();
				_postfix = StartPostfix();
				WaitForPort(ImapPort, _dovecot, "dovecot.log");
				WaitForPort(SmtpPort, _postfix, "postfix.log");
			}
			catch
			{
				Dispose();
				throw;
			}
		}

		public string Address(string user) => user + "@" + Domain;

		// Delivers a raw message (lines ending in CRLF or LF) into the inboxes of the users by LMTP, as Postfix does.
		public void Deliver(string message, params string[] users)
		{
			using (var client = new TcpClient(Host, LmtpPort))
			{
				NetworkStream stream = client.GetStream();
				var reader = new StreamReader(stream, Encoding.ASCII);
				void Say(string command, int code)
				{
					if (command != null)
					{
						byte[] bytes = Encoding.UTF8.GetBytes(command + "\r\n");
						stream.Write(bytes, 0, bytes.Length);
					}
					string reply;
					do
						reply = reader.ReadLine() ?? "";
					while (reply.Length > 3 && reply[3] == '-');
					if (!reply.StartsWith(code.ToString()))
						throw new InvalidOperationException("LMTP " + command + ": " + reply);
				}

				Say(null, 220);
				Say("LHLO localhost", 250);
				Say("MAIL FROM:<>", 250);
				foreach (string user in users)
					Say("RCPT TO:<" + Address(user) + ">", 250);
				Say("DATA", 354);
				string data = Regex.Replace(message.TrimEnd('\r', '\n'), "\r?\n", "\r\n");
				Say(Regex.Replace(data, "^\\.", "..", RegexOptions.Multiline) + "\r\n.", 250);
				foreach (string user in users.Skip(1))
					Say(null, 250);
				Say("QUIT", 221);
			}
		}

		// The messages in the user's inbox, oldest first, as stored (Dovecot writes LF line ends).
		public string[] Messages(string user)
		{
			string[] folders = { Path.Combine(MailDir, user, "new"), Path.Combine(MailDir, user, "cur") };
			return folders.Where(Directory.Exists).SelectMany(Directory.GetFiles).OrderBy(File.GetLastWriteTimeUtc).ThenBy(f => f, StringComparer.Ordinal).Select(File.ReadAllText).ToArray();
		}

		// Waits up to ten seconds for a message holding the text to reach the user's inbox, and returns it.
		public string WaitForMessage(string user, string text)
		{
			for (int i = 0; i < 100; i++, Thread.Sleep(100))
			{
				string message = Messages(user).FirstOrDefault(m => m.Contains(text));
				if (message != null)
					return message;
			}
			throw new TimeoutException("No message with \"" + text + "\" reached " + user);
		}

		// Empties the user's mailbox (all its folders), for a test that counts messages.
		public void Clear(string user)
		{
			string dir = Path.Combine(MailDir, user);
			if (Directory.Exists(dir))
				Directory.Delete(dir, true);
		}

		public void Dispose()
		{
			Process[] running = new[] { _dovecot, _postfix }.Where(p => p != null && !p.HasExited).ToArray();
			foreach (Process process in running)
				Start("kill", "-TERM " + process.Id).WaitForExit();
			foreach (Process process in running)
				process.WaitForExit();
			_dovecot = _postfix = null;
			for (int i = 0; _dir != null && Directory.Exists(_dir); i++)
			{
				try
				{
					Directory.Delete(_dir, true);
				}
				catch (IOException) when (i < 50)
				{
					Thread.Sleep(100);
				}
			}
		}

		private static string Setting(string name) => Environment.GetEnvironmentVariable("QUATEZO_" + name);

		private static int Port(string name, int own) => Setting(name) is string port ? int.Parse(port) : own;

		private static int[] FreePorts(int count)
		{
			TcpListener[] listeners = Enumerable.Range(0, count).Select(i => new TcpListener(IPAddress.Loopback, 0)).ToArray();
			foreach (TcpListener listener in listeners)
				listener.Start();
			int[] ports = listeners.Select(l => ((IPEndPoint)l.LocalEndpoint).Port).ToArray();
			foreach (TcpListener listener in listeners)
				listener.Stop();
			return ports;
		}

		// Starts a program whose error output goes to _errors, for the message of a failed start.
		private Process Start(string file, string arguments)
		{
			Process process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardError = true });
			process.ErrorDataReceived += (sender, e) => { lock (_errors) _errors.AppendLine(e.Data); };
			process.BeginErrorReadLine();
			return process;
		}

		private static void Run(string file, string arguments)
		{
			using (Process process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardError = true }))
			{
				string error = process.StandardError.ReadToEnd();
				process.WaitForExit();
				if (process.ExitCode != 0)
					throw new InvalidOperationException(file + " " + arguments + ": " + error);
			}
		}

		// Waits until the server takes connections on the port; if it ends or doesn't within 20 s, fails with its log.
		private void WaitForPort(int port, Process server, string log)
		{
			for (int i = 0; ; i++)
			{
				try
				{
					using (new TcpClient(Host, port))
						return;
				}
				catch (SocketException) when (i < 1000 && !server.HasExited)
				{
					Thread.Sleep(20);
				}
				catch (SocketException)
				{
					log = Path.Combine(_dir, log);
					throw new InvalidOperationException(server.StartInfo.FileName + " did not start: " + _errors + (File.Exists(log) ? File.ReadAllText(log) : ""));
				}
			}
		}
	}

	[CollectionDefinition(MailServers.Collection)]
	public class MailCollection : ICollectionFixture<MailServers>
	{
	}
}

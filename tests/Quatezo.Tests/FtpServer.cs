/*
 * Provides one shared FTP peer per test collection. If FTP_HOST is set, it reads a remote server's
 * address and credentials from environment variables; otherwise it builds a private server
 * configuration in a temp folder, starts the server and waits until both its ports accept TCP
 * connections. The constructor calls Run for each setup tool in order (folder permissions,
 * certificate, password hash, file permissions), writes the configuration, and only then calls
 * Start. Dispose stops the process and deletes the folder. xUnit creates the fixture once for the
 * "ftp" collection, so every test class in it shares the same server and must keep to folders of
 * its own.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Quatezo.Tests
{
	// The FTP peer: proftpd from a private configuration in a temp folder, on 127.0.0.1 and free ports, one port
	// plain/explicit TLS and one implicit TLS, with a user whose home is a throwaway folder. FTP_HOST, FTP_PORT,
	// FTP_IMPLICIT_PORT, FTP_USER and FTP_PASSWORD name another server instead. The implicit-TLS server announces no
	// MLST, so sessions there list with LIST.
	public sealed class FtpServer : IDisposable
	{
		public readonly string Host, User, Password;
		public readonly int Port, ImplicitPort;
		readonly string folder;
		readonly Process process;

		public FtpServer()
		{
			// When FTP_HOST is set, nothing local is started: folder and process stay null, and
			// Dispose relies on that to do nothing.
			Host = Environment.GetEnvironmentVariable("FTP_HOST");
			if (Host != null)
			{
				// Missing port variables fall back to 21 and 990, and int.Parse throws on a
				// non-numeric value; User and Password stay null when their variables are unset.
				Port = int.Parse(Environment.GetEnvironmentVariable("FTP_PORT") ?? "21");
				ImplicitPort = int.Parse(Environment.GetEnvironmentVariable("FTP_IMPLICIT_PORT") ?? "990");
				User = Environment.GetEnvironmentVariable("FTP_USER");
				Password = Environment.GetEnvironmentVariable("FTP_PASSWORD");
				return;
			}
			Host = "127.0.0.1";
			User = "tester";
			Password = "secret";
			// Two separate listening ports: the first serves plain and explicit TLS sessions, the
			// second the implicit-TLS virtual host.
			Port = FreePort();
			ImplicitPort = FreePort();
			// The passive base lies in 20000..39999. The main host takes base..base+100 and the
			// virtual host base+101..base+200, so the two ranges never overlap; for example, 25000
			// gives 25000–25100 and 25101–25200.
			int passive = 20000 + new Random().Next(20000);
			folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ftp-" + Guid.NewGuid().ToString("N"))).FullName;
			string home = Directory.CreateDirectory(Path.Combine(folder, "home")).FullName;
			// The configuration runs the server as "User nobody", so others need read and traverse
			// rights on the folder to reach the certificate, key and home.
			Run("chmod", "755 " + folder);
			// The home gets the same numeric uid:gid that the passwd line below gives the test
			// user, so a logged-in session can write there.
			Run("chown", "65534:65534 " + home);
			// A one-day self-signed certificate with an unencrypted key (-nodes), so the server
			// reads it without a passphrase; clients must accept it without validation.
			Run("openssl", "req -x509 -newkey rsa:2048 -nodes -days 1 -subj /CN=localhost -keyout " + folder + "/key.pem -out " + folder + "/cert.pem");
			// Run returns stdout with its trailing newline, and Trim drops it so the hash fits in
			// one passwd field.
			string hash = Run("openssl", "passwd -6 " + Password).Trim();
			// A passwd-format line: name, hash, uid, gid, empty comment, home and shell.
			// RequireValidShell off in the configuration keeps the shell from mattering.
			File.WriteAllText(folder + "/passwd", User + ":" + hash + ":65534:65534::" + home + ":/bin/sh\n");
			File.WriteAllText(folder + "/group", "nogroup:x:65534:\n");
			Run("chmod", "600 " + folder + "/passwd " + folder + "/group");
			// The same TLS block goes into both the main context and the virtual host; only
			// TLSv1.2 is offered.
			string tls = "TLSEngine on\nTLSProtocol TLSv1.2\nTLSRSACertificateFile " + folder + "/cert.pem\nTLSRSACertificateKeyFile " + folder + "/key.pem\nTLSLog " + folder + "/tls.log\n";
			// The main host leaves TLS optional (TLSRequired off), so plain and explicit sessions
			// share Port. The virtual host on ImplicitPort starts TLS at connect and turns
			// FactsAdvertise off. DefaultRoot ~ makes each session's "/" the user's home, which
			// the tests' "/" + dir paths rely on.
			File.WriteAllText(folder + "/proftpd.conf",
				"ServerName test\nServerType standalone\nDefaultAddress 127.0.0.1\nSocketBindTight on\nUseIPv6 off\nPort " + Port + "\n" +
				"User nobody\nGroup nogroup\nPidFile " + folder + "/proftpd.pid\nScoreboardFile " + folder + "/scoreboard\nDelayTable none\n" +
				"WtmpLog off\nTransferLog none\nSystemLog " + folder + "/system.log\nUseReverseDNS off\n" +
				"AuthOrder mod_auth_file.c\nAuthUserFile " + folder + "/passwd\nAuthGroupFile " + folder + "/group\nRequireValidShell off\n" +
				"DefaultRoot ~\nAllowOverwrite on\nAllowStoreRestart on\nAllowRetrieveRestart on\nPassivePorts " + passive + " " + (passive + 100) + "\n" +
				"LoadModule mod_tls.c\nLoadModule mod_digest.c\nLoadModule mod_deflate.c\nDigestEngine on\nDeflateEngine on\n" +
				tls + "TLSOptions NoSessionReuseRequired\nTLSRequired off\n" +
				"<VirtualHost 127.0.0.1>\nPort " + ImplicitPort + "\n" + tls + "TLSOptions UseImplicitSSL NoSessionReuseRequired\nFactsAdvertise off\n" +
				"AuthOrder mod_auth_file.c\nAuthUserFile " + folder + "/passwd\nAuthGroupFile " + folder + "/group\nRequireValidShell off\nDefaultRoot ~\n" +
				"PassivePorts " + (passive + 101) + " " + (passive + 200) + "\n</VirtualHost>\n");
			// -n keeps the server in the foreground, so the started process is the server itself
			// and Dispose can kill it.
			process = Start("proftpd", "-n -q -c " + folder + "/proftpd.conf", Host, Port, ImplicitPort);
		}

		// Starts a server and waits until it listens on the ports.
		internal static Process Start(string file, string arguments, string host, params int[] ports)
		{
			// stderr is redirected so that a failed start can be reported with the server's own
			// message.
			var process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardError = true });
			// Up to 100 rounds about 100 ms apart, roughly ten seconds, before giving up.
			for (int i = 0; i < 100; i++)
			{
				try
				{
					// Every port must accept a connection. A single refusal throws
					// SocketException, and the whole set is tried again in the next round.
					foreach (int port in ports)
						using (new TcpClient(host, port)) { }
					return process;
				}
				catch (SocketException)
				{
					// A server that has exited will never listen, so the wait stops at once and
					// its stderr is reported.
					if (process.HasExited)
						break;
					Thread.Sleep(100);
				}
			}
			// Reached after an early exit or after all 100 rounds; ReadToEnd blocks until the
			// process closes stderr.
			throw new InvalidOperationException(file + " did not start: " + process.StandardError.ReadToEnd());
		}

		internal static int FreePort()
		{
			// Binding to port 0 lets the OS choose an unused loopback port; the listener is
			// stopped so the server can bind that port afterwards.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		/// <summary>
		/// Runs a tool to completion and returns its stdout; a non-zero exit code throws with the
		/// command line and its stderr.
		/// </summary>
		internal static string Run(string file, string arguments)
		{
			using (var p = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true }))
			{
				// stdout is drained before WaitForExit, because a child that fills the pipe would
				// otherwise block and never exit.
				string output = p.StandardOutput.ReadToEnd();
				p.WaitForExit();
				if (p.ExitCode != 0)
					throw new InvalidOperationException(file + " " + arguments + ": " + p.StandardError.ReadToEnd());
				return output;
			}
		}

		public void Dispose()
		{
			// process is null when an external server was configured, and then there is nothing to
			// stop or delete.
			if (process == null)
				return;
			if (!process.HasExited)
				process.Kill();
			// Waiting for exit lets the server release its pid, log and scoreboard files before
			// the folder is deleted recursively.
			process.WaitForExit();
			Directory.Delete(folder, true);
		}
	}

	/// <summary>
	/// The name ties this fixture to classes marked [Collection("ftp")]. xUnit builds one FtpServer
	/// for all of them and disposes it after the last test.
	/// </summary>
	[CollectionDefinition("ftp")]
	public class FtpCollection : ICollectionFixture<FtpServer>
	{
	}
}

/*
 * Runs the Ftp client against a scripted TCP peer on loopback that answers each received command
 * line through a function. The tests check how PASV and EPSV replies open the data connection, how
 * multi-line and fragmented replies are read whole, and which exception status each failed login
 * reply gives. Every test logs in through the shared Login script before the reply under test.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Quatezo.Net;
using Xunit;

namespace Quatezo.Tests
{
	// The rules replies rest on, against a scripted peer that answers each command with a chosen reply, sent in
	// pieces where the rule is about pieces.
	public class FtpReplyTests
	{
		// Answers the welcome and each command line by the script, a "~" splitting a reply into pieces sent apart;
		// "{port}" or "{p1},{p2}" becomes a data port that sends "data" for RETR.
		sealed class ScriptedServer : IDisposable
		{
			readonly TcpListener control;
			readonly Thread thread;
			public readonly int Port;

			public ScriptedServer(IPAddress address, Func<string, string> answer)
			{
				// Port 0 lets the system choose a free port, which is read back into Port.
				control = new TcpListener(address, 0);
				control.Start();
				Port = ((IPEndPoint)control.LocalEndpoint).Port;
				// A background thread keeps a blocked Accept from holding the test host open.
				thread = new Thread(() => Serve(address, answer)) { IsBackground = true };
				thread.Start();
			}

			void Serve(IPAddress address, Func<string, string> answer)
			{
				using (Socket client = control.AcceptSocket())
				{
					var reader = new StreamReader(new NetworkStream(client), Encoding.ASCII);
					TcpListener data = null;
					// The empty first line makes the first answer the welcome.
					string line = "";
					while (line != null)
					{
						string reply = answer(line);
						// A null reply ends the session, and the socket closes as the using block
						// exits.
						if (reply == null)
							return;
						if (reply.Contains("{p"))
						{
							data = new TcpListener(address, 0);
							data.Start();
							int port = ((IPEndPoint)data.LocalEndpoint).Port;
							// The port is sent as its high and low bytes. For example, 50000
							// becomes "195,80", because 195 × 256 + 80 = 50000.
							reply = reply.Replace("{port}", port.ToString()).Replace("{p1},{p2}", (port >> 8) + "," + (port & 255));
						}
						foreach (string piece in reply.Split('~'))
						{
							client.Send(Encoding.ASCII.GetBytes(piece));
							// The pause makes each piece arrive as a separate read.
							Thread.Sleep(20);
						}
						// After the RETR reply, the peer serves four bytes on the data port,
						// closes it, then sends 226.
						if (line.StartsWith("RETR") && data != null)
						{
							using (Socket d = data.AcceptSocket())
								d.Send(Encoding.ASCII.GetBytes("data"));
							client.Send(Encoding.ASCII.GetBytes("226 Done\r\n"));
						}
						// ReadLine returns null once the client closes, which ends the loop.
						line = reader.ReadLine();
					}
				}
			}

			public void Dispose()
			{
				control.Stop();
			}
		}

		/// <summary>
		/// Answers the welcome, USER and PASS, and refuses FEAT. It returns null for anything else,
		/// leaving it to the test's own script.
		/// </summary>
		static string Login(string line)
		{
			if (line == "") return "220 Hi\r\n";
			if (line.StartsWith("USER")) return "331 Password\r\n";
			if (line.StartsWith("PASS")) return "230 In\r\n";
			if (line == "FEAT") return "500 No\r\n";
			return null;
		}

		[Theory]
		[InlineData("227 Entering Passive Mode (127,0,0,1,{p1},{p2}).\r\n", "PASV")]
		[InlineData("227 =127,0,0,1,{p1},{p2}\r\n", "PASV")]
		[InlineData("229 Entering Extended Passive Mode (|||{port}|)\r\n", "EPSV")]
		public void OpensTheDataConnectionThePassiveReplyNames(string passiveReply, string command)
		{
			// EPSV names only a port, so that case runs on IPv6 loopback to check the client
			// reuses the control address.
			IPAddress address = command == "EPSV" ? IPAddress.IPv6Loopback : IPAddress.Loopback;
			// SIZE answers 4, the length of the "data" the peer sends.
			using (var server = new ScriptedServer(address, line => Login(line) ?? (line == command ? passiveReply : line.StartsWith("TYPE") ? "200 Ok\r\n" : line.StartsWith("SIZE") ? "213 4\r\n" : line.StartsWith("RETR") ? "150 Here\r\n" : "500 " + line + "\r\n")))
			using (var ftp = new Ftp())
			{
				ftp.Connect(address.ToString(), server.Port);
				ftp.Authenticate("u", "p");
				var received = new MemoryStream();
				ftp.DownloadFile("f", received);
				Assert.Equal("data", Encoding.ASCII.GetString(received.ToArray()));
			}
		}

		/// <summary>
		/// In the first case, a line starting with a space and a "211-" line do not end the reply;
		/// only "211 End" does, giving four lines. The second case splits the code and the CRLF
		/// across sends. The third ends with a bare LF.
		/// </summary>
		[Theory]
		[InlineData("211-Status\r\n 211 not the end\r\n211-still not\r\n211 End\r\n", 211, "End", 4)]
		[InlineData("21~1-Sta~tus\r~\n211 E~nd\r\n", 211, "End", 2)]
		[InlineData("200 One line\n", 200, "One line", 1)]
		public void ReadsRepliesWholeHoweverTheyArrive(string reply, int code, string text, int lines)
		{
			using (var server = new ScriptedServer(IPAddress.Loopback, line => Login(line) ?? (line == "STAT" ? reply : null)))
			using (var ftp = new Ftp())
			{
				ftp.Connect("127.0.0.1", server.Port);
				ftp.Authenticate("u", "p");
				ftp.SendCommand("STAT");
				FtpResponse response = ftp.ReadResponse();
				Assert.Equal(code, response.Code);
				Assert.Equal(text, response.Description);
				Assert.Equal(lines, response.RawResponse.TrimEnd().Split('\n').Length);
			}
		}

		[Theory]
		[InlineData("530 Login incorrect\r\n", FtpExceptionStatus.ProtocolError)]
		[InlineData("", FtpExceptionStatus.ConnectionClosed)]
		[InlineData("hello\r\n", FtpExceptionStatus.InvalidResponse)]
		public void FailedRepliesGiveTheirStatus(string passReply, FtpExceptionStatus status)
		{
			// A 530 reply gives ProtocolError. An empty script entry makes the peer close, giving
			// ConnectionClosed. A line with no reply code gives InvalidResponse.
			using (var server = new ScriptedServer(IPAddress.Loopback, line => line.StartsWith("PASS") ? (passReply == "" ? null : passReply) : Login(line)))
			using (var ftp = new Ftp())
			{
				ftp.Connect("127.0.0.1", server.Port);
				Assert.Equal(status, Assert.Throws<FtpException>(() => ftp.Authenticate("u", "p")).Status);
			}
		}
	}
}

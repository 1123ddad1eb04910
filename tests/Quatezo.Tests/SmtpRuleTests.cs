using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Quatezo.Net;
using Quatezo.Net.Mail;
using Xunit;

namespace Quatezo.Tests
{
	// The rules the SMTP jobs rest on: dot-stuffing of the data, replies read in pieces and over several lines, and
	// the envelope taken from the message or from address texts (against a scripted peer that records what it gets).
	public class SmtpRuleTests
	{
		// Greets, answers EHLO with its own reply and each other command line by the script (else "250 ok", QUIT
		// "221 bye"), a "~" splitting a reply into pieces sent apart; after "354" it takes data up to the dot line.
		sealed class ScriptedServer : IDisposable
		{
			readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			public readonly List<string> Lines = new List<string>();
			public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

			public ScriptedServer(Func<string, string> answer)
			{
				listener.Start();
				new Thread(() => Serve(answer)) { IsBackground = true }.Start();
			}

			void Serve(Func<string, string> answer)
			{
				using (Socket client = listener.AcceptSocket())
				{
					var reader = new StreamReader(new NetworkStream(client), Encoding.UTF8);
					string reply = "220 ready\r\n", line;
					while (true)
					{
						foreach (string piece in reply.Split('~'))
						{
							client.Send(Encoding.UTF8.GetBytes(piece));
							Thread.Sleep(20);
						}
						bool data = reply.StartsWith("354");
						while ((line = reader.ReadLine()) != null && data && line != ".")
							lock (Lines)
								Lines.Add(line);
						if (line == null)
							return;
						if (!data)
							lock (Lines)
								Lines.Add(line);
						reply = data ? "250 queued\r\n" : line.StartsWith("EHLO ") ? "250-scripted\r\n250 8BITMIME\r\n" : answer(line) ?? (line == "QUIT" ? "221 bye\r\n" : "250 ok\r\n");
					}
				}
			}

			public void Dispose()
			{
				listener.Stop();
			}
		}

		[Theory]
		[InlineData("a\r\n.\r\n", "a\r\n..\r\n", false)]
		[InlineData(".first\r\nx\r\n..two\r\n.", "..first\r\nx\r\n...two\r\n..", true)]
		[InlineData("body\r\n.sig\r\n", "body\r\n..sig\r\n", false)]
		[InlineData("lf\n.dot\nend", "lf\n..dot\nend", true)]
		[InlineData("no dots\r\n", "no dots\r\n", false)]
		[InlineData("", "", true)]
		public void DataIsDotStuffed(string data, string stuffed, bool missingLineBreak)
		{
			// Read in pieces of one byte, a few bytes and the size the client sends in.
			foreach (int size in new[] { 1, 3, 4096 })
			{
				var reader = new DotStuffingReader(new MemoryStream(Encoding.ASCII.GetBytes(data)), true);
				var output = new MemoryStream();
				byte[] buffer = new byte[size];
				int count;
				bool endReported = false;
				while ((count = reader.Read(buffer, 0, size)) > 0)
				{
					// Once the reader says it has ended, nothing may follow.
					Assert.False(endReported);
					output.Write(buffer, 0, count);
					endReported = reader.IsEndOfStream;
				}
				Assert.Equal(stuffed, Encoding.ASCII.GetString(output.ToArray()));
				Assert.Equal(missingLineBreak, reader.MissingFinalLineBreak);
			}
		}

		[Theory]
		[InlineData("250 done\r\n", 250, "done")]
		[InlineData("2~50 do~ne\r~\n", 250, "done")]
		[InlineData("250-first\r\n250-250 inside\r~\n250-\r\n250 last\r\n", 250, "first\n250 inside\n\nlast")]
		[InlineData("550-5.1.1 one~\r\n550 5.1.1 two  \r\n", 550, "5.1.1 one\n5.1.1 two")]
		[InlineData("25\r\n", 0, null)]
		[InlineData("250*x\r\n", 0, null)]
		[InlineData("2x0 x\r\n", 0, null)]
		public void RepliesAreReadInPiecesAndOverLines(string reply, int code, string description)
		{
			using (var server = new ScriptedServer(line => line == "X" ? reply : null))
			using (var client = new SmtpClient())
			{
				client.Connect("127.0.0.1", server.Port, SecurityMode.None);
				client.SendCommand("X");
				if (description == null)
				{
					Assert.Equal(MailClientExceptionStatus.InvalidResponse, Assert.Throws<SmtpException>(() => client.ReadResponse()).Status);
					return;
				}
				SmtpResponse response = client.ReadResponse();
				Assert.Equal(code, response.Code);
				Assert.Equal(description, response.Description);
				Assert.Equal(reply.Replace("~", "").Substring(0, reply.Replace("~", "").Length - 2), response.RawResponse);
				client.KeepAlive();
			}
		}

		public static IEnumerable<object[]> Envelopes()
		{
			var message = new MailMessage();
			message.From = "\"Doe, John\" <john@example.com>";
			message.To = "Team: ann@example.com, =?utf-8?Q?Zo=C3=AB?= <zoe@example.com>;, \"x, y\" <xy@example.com>";
			message.CC = "ANN@example.com (Ann again)";
			message.Bcc = "hidden@example.com";
			yield return new object[] { message, null, null, "john@example.com|ann@example.com,zoe@example.com,xy@example.com,hidden@example.com" };
			yield return new object[] { message, "Bounce <bounce@example.com>", "a@example.com, \"B, C\" <b@example.com>", "bounce@example.com|a@example.com,b@example.com" };
			var sent = new MailMessage();
			sent.From = "author@example.com";
			sent.Headers.Add("Sender", "Secretary <secretary@example.com>");
			sent.To = "<@route.example:route@example.com>";
			yield return new object[] { sent, null, null, "secretary@example.com|route@example.com" };
		}

		// MAIL FROM and RCPT TO from the message (Sender, else the first From; To, CC and Bcc, each once) or from the
		// texts given; Bcc never reaches the data.
		[Theory]
		[MemberData(nameof(Envelopes))]
		public void EnvelopeComesFromMessageOrAddressTexts(MailMessage message, string sender, string recipients, string envelope)
		{
			using (var server = new ScriptedServer(line => line == "DATA" ? "354 go\r\n" : null))
			using (var client = new SmtpClient())
			{
				client.Connect("127.0.0.1", server.Port, SecurityMode.None);
				if (sender == null)
					client.Send(message);
				else
					client.Send(message, sender, recipients);
				client.Disconnect();
				string[] lines;
				lock (server.Lines)
					lines = server.Lines.ToArray();
				string from = Array.Find(lines, l => l.StartsWith("MAIL FROM:"));
				string[] to = Array.ConvertAll(Array.FindAll(lines, l => l.StartsWith("RCPT TO:")), l => l.Substring(9).Trim('>'));
				Assert.Equal(envelope, from.Substring(11).Trim('>') + "|" + string.Join(",", to));
				Assert.DoesNotContain(lines, l => l.Contains("hidden@") && !l.StartsWith("RCPT TO:"));
			}
		}
	}
}

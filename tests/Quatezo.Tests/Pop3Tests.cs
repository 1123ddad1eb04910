/*
 * Tests the Pop3Client against the fixture's Dovecot over POP3, then tests the parsing and
 * collection rules it uses without the network. xUnit builds a fresh instance for each test, so
 * the constructor runs every time: it empties the user's mailbox and delivers the two messages
 * below by LMTP. The live tests can therefore count on two messages, numbered 1 and 2. The
 * collection attribute shares one MailServers across the mail test classes, and xUnit runs the
 * tests of one collection one at a time, so no other test changes the mailbox mid-test. The unit
 * tests at the end ignore the mailbox.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Quatezo.Net;
using Quatezo.Net.Mail;
using Xunit;

namespace Quatezo.Tests
{
	// The Pop3Client jobs against the fixture's Dovecot, on two messages put in the user's mailbox
	// before each test; then the rules they rest on.
	[Collection(MailServers.Collection)]
	public class Pop3Tests
	{
		/// <summary>
		/// LF line ends: Deliver turns them into CRLF and dot-stuffs the ".dot line" and lone "."
		/// lines. The download tests expect both lines back unstuffed, and the lone "." must not
		/// end the transfer early.
		/// </summary>
		const string First = "From: Ann <ann@example.test>\nTo: alice@example.test\nSubject: First\nMessage-ID: <first@example.test>\n\nHello\n.dot line\n.\nend\n";
		/// <summary>
		/// The encoded-word subject is expected to decode to "Grüße". The plain part's "Body text"
		/// is the text the constructor waits for, and the base64 attachment is expected as the
		/// bytes 0, 1, 2, 3.
		/// </summary>
		const string Second = "From: Bob <bob@example.test>\nTo: alice@example.test\nSubject: =?utf-8?q?Gr=C3=BC=C3=9Fe?=\nMIME-Version: 1.0\n" +
			"Content-Type: multipart/mixed; boundary=\"b1\"\n\n--b1\nContent-Type: text/plain; charset=utf-8\n\nBody text\n" +
			"--b1\nContent-Type: application/octet-stream; name=\"a.bin\"\nContent-Disposition: attachment; filename=\"a.bin\"\nContent-Transfer-Encoding: base64\n\nAAECAw==\n--b1--\n";

		readonly MailServers server;

		public Pop3Tests(MailServers server)
		{
			this.server = server;
			// Earlier tests delete messages, and Clear removes the whole maildir, so each test
			// starts from an empty mailbox.
			server.Clear(server.User);
			server.Deliver(First, server.User);
			server.Deliver(Second, server.User);
			// Polls the maildir, for up to ten seconds, for the second message's text before any
			// test starts.
			server.WaitForMessage(server.User, "Body text");
		}

		/// <summary>
		/// Picks the implicit-TLS port only for Implicit, since Explicit upgrades on the plain port
		/// with STLS. The callback accepts any certificate, so the fixture's self-signed one
		/// passes.
		/// </summary>
		Pop3Client Open(SecurityMode security = SecurityMode.None)
		{
			var client = new Pop3Client { ServerCertificateValidationCallback = (s, c, ch, e) => true };
			client.Connect(server.Host, security == SecurityMode.Implicit ? server.Pop3sPort : server.Pop3Port, security);
			client.Authenticate(server.User, server.Password, MailClientAuthenticationMethod.Auto);
			return client;
		}

		// The README's session.
		[Fact]
		public void ReadmeSessionListsDownloadsAndDeletes()
		{
			string host = server.Host, user = server.User, password = server.Password;
			int port = server.Pop3Port;
			var lines = new List<string>();

			var pop3 = new Pop3Client();
			pop3.Connect(host, port, SecurityMode.None);   // or SecurityMode.Explicit (STLS), Implicit (port 995)
			pop3.Authenticate(user, password, MailClientAuthenticationMethod.Auto);
			foreach (Pop3Message item in pop3.ListMessages(Pop3EnvelopeParts.SequenceNumber | Pop3EnvelopeParts.UniqueId | Pop3EnvelopeParts.Size | Pop3EnvelopeParts.Headers))
				lines.Add(item.SequenceNumber + " " + item.UniqueId + " " + item.Size + " " + item.Subject);
			// Downloads message 2 before deleting message 1, within a session where numbers stay
			// fixed.
			MailMessage message = pop3.DownloadMailMessage(2);
			pop3.Delete(1);
			pop3.Disconnect(true);             // QUIT: the deletion takes effect

			Assert.Equal(new[] { "1", "2" }, lines.Select(l => l.Split(' ')[0]));
			// A split limit of 4 keeps a subject with spaces whole as the fourth field.
			Assert.Equal(new[] { "First", "Grüße" }, lines.Select(l => l.Split(new[] { ' ' }, 4)[3]));
			Assert.Equal("Body text", message.BodyText.TrimEnd());
			// A new session sees one message, so the Disconnect(true) above committed the
			// deletion.
			pop3 = Open();
			Assert.Equal(1, pop3.GetMailboxInfo().MessageCount);
			pop3.Disconnect(true);
		}

		/// <summary>
		/// Pairs each security mode with mechanisms the fixture's Dovecot enables. Its plain-stored
		/// passwords allow APOP and the challenge mechanisms.
		/// </summary>
		[Theory]
		[InlineData(SecurityMode.None, MailClientAuthenticationMethod.ClearText)]
		[InlineData(SecurityMode.None, MailClientAuthenticationMethod.Apop)]
		[InlineData(SecurityMode.Explicit, MailClientAuthenticationMethod.Plain)]
		[InlineData(SecurityMode.Explicit, MailClientAuthenticationMethod.Login)]
		[InlineData(SecurityMode.Implicit, MailClientAuthenticationMethod.CramMD5)]
		[InlineData(SecurityMode.Implicit, MailClientAuthenticationMethod.DigestMD5)]
		public void ConnectsLogsInAndDisconnects(SecurityMode security, MailClientAuthenticationMethod method)
		{
			var client = new Pop3Client { ServerCertificateValidationCallback = (s, c, ch, e) => true };
			var states = new List<MailClientTransferState>();
			client.Progress += (s, e) => states.Add(e.State);
			client.Connect(server.Host, security == SecurityMode.Implicit ? server.Pop3sPort : server.Pop3Port, security);
			// The method must be reported as supported after Connect and before any login.
			Assert.Contains(method, client.SupportedAuthenticationMethods);
			client.Authenticate(server.User, server.Password, method);
			Assert.Equal(2, client.GetMailboxInfo().MessageCount);
			client.Disconnect(true);
			// Over the whole session, Progress fires exactly once, with Connected.
			Assert.Equal(MailClientTransferState.Connected, Assert.Single(states));
			// After Disconnect, operations throw instead of reconnecting.
			Assert.Throws<InvalidOperationException>(() => client.GetMailboxInfo());
		}

		[Fact]
		public void WrongPasswordFailsAndTheSessionGoesOn()
		{
			var client = new Pop3Client();
			client.Connect(server.Host, server.Pop3Port, SecurityMode.None);
			// The server's -ERR surfaces as ProtocolError, and the client remains connected but
			// not logged in.
			var e = Assert.Throws<Pop3Exception>(() => client.Authenticate(server.User, "wrong", MailClientAuthenticationMethod.Auto));
			Assert.Equal(MailClientExceptionStatus.ProtocolError, e.Status);
			Assert.Throws<InvalidOperationException>(() => client.GetMailboxInfo());
			// The credential-less overload with Plain is rejected as an argument error before
			// anything is sent.
			Assert.Throws<ArgumentException>(() => client.Authenticate(MailClientAuthenticationMethod.Plain));
			// The retry in the same session succeeds.
			client.Authenticate(server.User, server.Password, MailClientAuthenticationMethod.ClearText);
			Assert.Equal(2, client.GetMailboxInfo().MessageCount);
			client.Disconnect(false);
		}

		[Fact]
		public void ListsTheMailboxWithEachPart()
		{
			using (Pop3Client client = Open())
			{
				Pop3MailboxInfo info = client.GetMailboxInfo();
				var progress = new List<string>();
				// The handler is attached after GetMailboxInfo, so only ListMessages reports, once
				// per message: "1/2", then "2/2".
				client.MessageListProgress += (s, e) => progress.Add(e.Downloaded + "/" + e.Total);
				Pop3MessageCollection all = client.ListMessages(Pop3EnvelopeParts.SequenceNumber | Pop3EnvelopeParts.UniqueId | Pop3EnvelopeParts.Size | Pop3EnvelopeParts.Headers);

				Assert.Equal(new[] { "1/2", "2/2" }, progress);
				Assert.Equal(2, info.MessageCount);
				// The per-message sizes from the listing add up to the mailbox total.
				Assert.Equal(info.Size, all.Sum(m => m.Size));
				Assert.Equal(new[] { 1, 2 }, all.Select(m => m.SequenceNumber));
				// Find by unique ID returns the same instance held in the collection.
				Assert.Same(all[1], all.Find(all[1].UniqueId));
				Assert.Equal("Ann <ann@example.test>", all[0].From.ToString());
				Assert.Equal("first@example.test", all[0].MessageId.ToString().Trim('<', '>'));
				Assert.Equal("Grüße", all[1].Subject);
				Assert.True(all[1].HeadersParsed);

				// Only Size is requested, so the unrequested parts keep their defaults: a null ID,
				// sequence number 0 and no parsed headers.
				Pop3Message sizeOnly = client.ListMessages(Pop3EnvelopeParts.Size)[1];
				Assert.Equal(all[1].Size, sizeOnly.Size);
				Assert.Null(sizeOnly.UniqueId);
				Assert.Equal(0, sizeOnly.SequenceNumber);
				Assert.False(sizeOnly.HeadersParsed);
				Pop3Message idOnly = client.ListMessages(Pop3EnvelopeParts.UniqueId)[0];
				Assert.Equal(all[0].UniqueId, idOnly.UniqueId);
				Assert.Equal(0, idOnly.Size);
				client.Disconnect(true);
			}
		}

		[Fact]
		public void DownloadsMessagesHeadersAndMailMessages()
		{
			// A unique temp name; the finally block deletes the file even when an assertion fails.
			string file = Path.Combine(Path.GetTempPath(), "pop3-" + Guid.NewGuid().ToString("N") + ".eml");
			try
			{
				using (Pop3Client client = Open(SecurityMode.Explicit))
				{
					long received = 0;
					// Keeps the last BytesTransferred, which must equal the length the download
					// returns.
					client.Progress += (s, e) => received = e.BytesTransferred;
					var stream = new MemoryStream();
					long length = client.DownloadMessage(1, stream);
					string text = Encoding.UTF8.GetString(stream.ToArray());
					Assert.Equal(length, stream.Length);
					Assert.Equal(length, received);
					// Only the tail is compared, because delivery may put header lines before
					// From. The tail shows CRLF line ends and the dots unstuffed.
					Assert.EndsWith("\r\nSubject: First\r\nMessage-ID: <first@example.test>\r\n\r\nHello\r\n.dot line\r\n.\r\nend\r\n", text);
					// The size reported for a message equals the bytes downloaded.
					Assert.Equal(client.DownloadPop3Message(1, Pop3EnvelopeParts.Size).Size, length);

					Assert.Equal(length, client.DownloadMessage(1, file));
					Assert.Equal(stream.ToArray(), File.ReadAllBytes(file));

					var headers = new MemoryStream();
					client.DownloadMessageHeaders(1, headers);
					// The headers download is the message up to and including the blank line that
					// ends the header.
					Assert.Equal(text.Substring(0, text.IndexOf("\r\n\r\n") + 4), Encoding.UTF8.GetString(headers.ToArray()));

					Pop3Message one = client.DownloadPop3Message(2, Pop3EnvelopeParts.UniqueId | Pop3EnvelopeParts.Headers);
					Assert.Equal("Grüße", one.Subject);
					Assert.Equal(2, client.GetSequenceNumber(one.UniqueId));
					// Size wasn't requested, so it stays 0.
					Assert.Equal(0, one.Size);

					MailMessage message = client.DownloadMailMessage(2);
					Assert.Equal("Grüße", message.Subject);
					Assert.Equal("Body text", message.BodyText.TrimEnd());
					var content = new MemoryStream();
					message.Attachments.Single().GetContentStream().CopyTo(content);
					Assert.Equal(new byte[] { 0, 1, 2, 3 }, content.ToArray());
					client.Disconnect(true);
				}
			}
			finally
			{
				File.Delete(file);
			}
		}

		[Fact]
		public void DeletesUndeletesAndFindsSequenceNumbers()
		{
			Pop3Client client = Open(SecurityMode.Implicit);
			// Captures message 2's unique ID before any deletion to check its renumbering at the
			// end.
			string second = client.DownloadPop3Message(2, Pop3EnvelopeParts.UniqueId).UniqueId;
			Assert.Equal(-1, client.GetSequenceNumber("no-such-id"));
			client.Delete(1);
			// A message marked deleted is left out of the count until Undelete restores it.
			Assert.Equal(1, client.GetMailboxInfo().MessageCount);
			client.Undelete();
			Assert.Equal(2, client.GetMailboxInfo().MessageCount);
			client.Delete(1);
			client.Disconnect(false);          // RSET, QUIT: nothing is deleted

			client = Open();
			Assert.Equal(2, client.GetMailboxInfo().MessageCount);
			client.Delete(1);
			client.Disconnect(true);
			client = Open();
			// With message 1 deleted and committed, the old message 2 is number 1 in a new
			// session.
			Assert.Equal(1, client.GetSequenceNumber(second));
			client.Disconnect(true);
		}

		[Fact]
		public void SendsRawCommandsAndReadsResponses()
		{
			using (Pop3Client client = Open())
			{
				// Reading a response with no raw command pending throws.
				Assert.Throws<InvalidOperationException>(() => client.ReadResponse());
				client.SendCommand("STAT", false);
				// While a raw response is unread, the client's own operations refuse to run.
				Assert.Throws<InvalidOperationException>(() => client.GetMailboxInfo());
				Assert.Matches("^\\+OK 2 [0-9]+$", client.ReadResponse());

				// The second argument marks a multi-line reply. TOP 1 2 yields the header and two
				// body lines, unstuffed, without the terminator.
				client.SendCommand("TOP 1 2", true);
				string response = client.ReadResponse();
				Assert.StartsWith("+OK", response);
				Assert.EndsWith("\r\nMessage-ID: <first@example.test>\r\n\r\nHello\r\n.dot line\r\n", response);

				client.SendCommand("RETR 9", true);
				// A raw -ERR comes back as text rather than an exception, and the session stays
				// usable.
				Assert.StartsWith("-ERR", client.ReadResponse());
				Assert.Equal(2, client.GetMailboxInfo().MessageCount);
				client.Disconnect(true);
			}
		}

		// Dovecot offers no NTLM (Debian builds it with winbind's only), so the system package's
		// exchange is refused by the server, and the session goes on.
		[Fact]
		public void SspiLoginReachesTheServer()
		{
			var client = new Pop3Client();
			client.Connect(server.Host, server.Pop3Port, SecurityMode.None);
			// The NTLM exchange reaches the server, which refuses it with its own message.
			var e = Assert.Throws<Pop3Exception>(() => client.Authenticate(SspiAuthenticationMethod.Ntlm, null, server.User, server.Password, null));
			Assert.Equal(MailClientExceptionStatus.ProtocolError, e.Status);
			Assert.Contains("Unsupported authentication mechanism", e.Message);
			Assert.Throws<Pop3Exception>(() => client.Authenticate(SspiAuthenticationMethod.Auto, null, null, null, null));
			// After both refusals, a plain login in the same session still works.
			client.Authenticate(server.User, server.Password, MailClientAuthenticationMethod.Plain);
			client.Disconnect(true);
		}

		// A -ERR fails the operation and keeps the session; a bad argument or a missing login fails
		// before anything is sent.
		[Fact]
		public void ErrorStatuses()
		{
			using (Pop3Client client = Open())
			{
				// Message 9 doesn't exist, so the server's -ERR becomes ProtocolError.
				var e = Assert.Throws<Pop3Exception>(() => client.DownloadMessage(9, new MemoryStream()));
				Assert.Equal(MailClientExceptionStatus.ProtocolError, e.Status);
				// Sequence numbers start at 1, so 0 fails locally.
				Assert.Throws<ArgumentOutOfRangeException>(() => client.Delete(0));
				Assert.Throws<ArgumentException>(() => client.ListMessages(Pop3EnvelopeParts.None));
				// Logging in again while logged in is refused.
				Assert.Throws<InvalidOperationException>(() => client.Authenticate(server.User, server.Password, MailClientAuthenticationMethod.ClearText));
				Assert.Equal(2, client.GetMailboxInfo().MessageCount);
				client.Disconnect(true);
			}
			var closed = new Pop3Client();
			Assert.Equal("Not connected to the server.", Assert.Throws<InvalidOperationException>(() => closed.GetMailboxInfo()).Message);
		}

		[Fact]
		public void MethodHandlesNameEveryPublicMethod()
		{
			// Reflects over the internal Pop3ClientMethods. Each public static field must hold a
			// value, and a null one fails with the field's name.
			foreach (FieldInfo field in typeof(Pop3Client).Assembly.GetType("Quatezo.Net.Mail.Pop3ClientMethods").GetFields(BindingFlags.Public | BindingFlags.Static))
				Assert.True(field.GetValue(null) != null, field.Name);
		}

		// Dot-stuffing undone; the lone "." ends the data wherever the chunks split the lines.
		[Theory]
		[InlineData(new[] { "a\r\n..b\r\n.\r\n" }, "a\r\n.b\r\n", true)]
		[InlineData(new[] { "a\r", "\n.", ".\r\n", ".", "\r\n" }, "a\r\n.\r\n", true)]
		[InlineData(new[] { "a\r\n. \r\n.x\r\n" }, "a\r\n \r\nx\r\n", false)]
		[InlineData(new[] { ".\r\n" }, "", true)]
		public void DotUnstuffing(string[] chunks, string expected, bool ended)
		{
			var output = new MemoryStream();
			var reader = new DotUnstuffingStream(output);
			// ASCII encodes one byte per character, so chunk.Length is the byte count written.
			foreach (string chunk in chunks)
				reader.Write(Encoding.ASCII.GetBytes(chunk), 0, chunk.Length);
			// Across the cases, doubled dots lose one dot even when CRLF and dots are split over
			// writes. Without a lone "." the terminator isn't found, and the terminator alone
			// gives empty output.
			Assert.Equal(expected, Encoding.ASCII.GetString(output.ToArray()));
			Assert.Equal(ended, reader.TerminatorFound);
			// BytesWritten counts output bytes, after unstuffing.
			Assert.Equal(expected.Length, reader.BytesWritten);
		}

		[Theory]
		[InlineData("+OK 3 1200", 3, 1200L)]
		[InlineData("2 607", 2, 607L)]
		[InlineData("1  99999999999", 1, 99999999999L)]
		public void ListLinesParse(string line, int number, long size)
		{
			// A leading "+OK", doubled spaces and sizes beyond int range all parse.
			Pop3ResponseParser.ParseNumberAndSize(line, out int n, out long s);
			Assert.Equal((number, size), (n, s));
		}

		[Theory]
		[InlineData("1 000000016b1f1872", 1, "000000016b1f1872")]
		[InlineData("+OK 12 abc-DEF.1", 12, "abc-DEF.1")]
		[InlineData("7 ", 7, "")]
		public void UidlLinesParse(string line, int number, string uniqueId)
		{
			// Nothing after the number's space gives an empty ID rather than an error.
			Pop3ResponseParser.ParseNumberAndUniqueId(line, out int n, out string id);
			Assert.Equal((number, uniqueId), (n, id));
		}

		[Theory]
		[InlineData("+OK")]
		[InlineData("-ERR no such message")]
		public void UnparsableListLinesAreInvalidResponses(string line)
		{
			// Lines without a number are InvalidResponse, even a server's -ERR, unlike the
			// ProtocolError of a failed command.
			Assert.Equal(MailClientExceptionStatus.InvalidResponse, Assert.Throws<Pop3Exception>(() => Pop3ResponseParser.ParseNumberAndSize(line, out int n, out long s)).Status);
			Assert.Equal(MailClientExceptionStatus.InvalidResponse, Assert.Throws<Pop3Exception>(() => Pop3ResponseParser.ParseNumberAndUniqueId(line, out int n, out string id)).Status);
		}

		[Fact]
		public void DuplicateListEntriesAreInvalidResponses()
		{
			var messages = new Pop3MessageCollection();
			messages.AddMessage(new Pop3Message(1, "a", 10), false);
			// With the flag false, a repeated unique ID is an invalid response.
			Assert.Equal(MailClientExceptionStatus.InvalidResponse, Assert.Throws<Pop3Exception>(() => messages.AddMessage(new Pop3Message(2, "a", 10), false)).Status);
			// With the flag true, the same entry is accepted, yet Find still returns the first
			// holder of "a".
			messages.AddMessage(new Pop3Message(2, "a", 10), true);
			// A repeated sequence number with a new ID fails too, and the failed add leaves "b"
			// unfindable.
			Assert.Equal(MailClientExceptionStatus.InvalidResponse, Assert.Throws<Pop3Exception>(() => messages.AddMessage(new Pop3Message(2, "b", 10), false)).Status);
			Assert.Equal(1, messages.Find("a").SequenceNumber);
			Assert.Null(messages.Find("b"));
			// The public Add throws ArgumentException and adds nothing.
			Assert.Throws<ArgumentException>(() => messages.Add(new Pop3Message(1, "c", 10)));
			Assert.Null(messages.Find("c"));
		}
	}
}

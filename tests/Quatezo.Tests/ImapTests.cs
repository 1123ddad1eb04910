/*
 * Integration tests that drive ImapClient against the IMAP server in the shared mail-server
 * fixture. Tests that need mail call Fill, which empties the user's mailbox, delivers three
 * composed messages in a fixed order and creates an empty Archive folder, so each test starts from
 * the same messages and numbers. Login gives an authenticated client for the tests that do not
 * exercise login themselves. The checks cover login methods, folders, search, listing and sorting,
 * downloads, upload with flags, copy and purge, and compression. A silent local listener provides
 * timeout and abort cases, and the SASL helpers are checked without a server.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Quatezo.Net;
using Quatezo.Net.Mail;
using Xunit;

namespace Quatezo.Tests
{
	// The IMAP jobs against the fixture's Dovecot, on three messages delivered to the user's inbox
	// (non-ASCII headers and text; text and HTML with an attachment; plain text) and an empty
	// Archive folder; then the SASL answers the mail clients share.
	[Collection(MailServers.Collection)]
	public class ImapTests
	{
		/// <summary>
		/// The cast wraps, so the 300 bytes run 0 to 255 and then 0 to 43, covering every byte
		/// value. Tests compare downloaded attachments with this array byte for byte, and use its
		/// length as a lower bound for the size of the Report message.
		/// </summary>
		private static readonly byte[] AttachedData = Enumerable.Range(0, 300).Select(i => (byte) i).ToArray();
		private readonly MailServers servers;

		public ImapTests(MailServers servers)
		{
			this.servers = servers;
		}

		private void Fill()
		{
			// The three Deliver calls below run in a fixed order, so the messages are 1, 2 and 3.
			// The assertions on sequence numbers and UIDs in the other tests depend on that order.
			servers.Clear(servers.User);
			// A fresh folder lets the attachment keep the plain name data.bin, which later tests
			// read back from the body structure.
			string folder = Path.Combine(Path.GetTempPath(), "imap-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			try
			{
				string data = Path.Combine(folder, "data.bin");
				File.WriteAllBytes(data, AttachedData);
				servers.Deliver(Compose("Jörg Müller <joerg@example.com>", "Grüße aus Köln", "Hallo Welt, schöne Grüße", null, null), servers.User);
				servers.Deliver(Compose("ann@example.com", "Report", "see attached", "<p>see <b>attached</b></p>", data), servers.User);
				servers.Deliver(Compose("bob@example.com", "Plain note", "just text", null, null), servers.User);
			}
			finally
			{
				// Compose has already serialized the attachment into the delivered text, so the
				// file can go before the deliveries are used.
				Directory.Delete(folder, true);
			}
			// The Archive folder is created directly in maildir layout as ".Archive" with cur, new
			// and tmp. This matches the "." level delimiter that FoldersAreListedAndSelected
			// expects.
			string user = Path.Combine(servers.MailDir, servers.User);
			foreach (string sub in new[] { "cur", "new", "tmp" })
				Directory.CreateDirectory(Path.Combine(user, ".Archive", sub));
			// Files created by the test get mail:mail ownership so the server can use them.
			// WaitForExit keeps the next login from running before chown finishes.
			Process.Start(new ProcessStartInfo("chown", "-R mail:mail " + user) { UseShellExecute = false }).WaitForExit();
		}

		/// <summary>
		/// Builds a message addressed to the fixture user and returns its saved form as a string.
		/// Reading it as ASCII relies on the writer producing 7-bit output, which MailMimeTests
		/// checks.
		/// </summary>
		private string Compose(string from, string subject, string text, string html, string attachment)
		{
			var message = new MailMessage();
			message.From = from;
			message.To = servers.Address(servers.User);
			message.Subject = subject;
			message.BodyText = text;
			if (html != null) message.BodyHtml = html;
			if (attachment != null) message.Attachments.Add(new Attachment(attachment));
			var stream = new MemoryStream();
			message.Save(stream);
			return Encoding.ASCII.GetString(stream.ToArray());
		}

		/// <summary>
		/// Accepts any server certificate so TLS sessions to the fixture succeed. Implicit TLS goes
		/// to the IMAPS port, and the other modes use the plain port. Auto lets the client pick
		/// among the methods the server offers.
		/// </summary>
		private ImapClient Login(SecurityMode security = SecurityMode.None)
		{
			var imap = new ImapClient();
			imap.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
			imap.Connect(servers.Host, security == SecurityMode.Implicit ? servers.ImapsPort : servers.ImapPort, security);
			imap.Authenticate(servers.User, servers.Password, MailClientAuthenticationMethod.Auto);
			return imap;
		}

		[Theory]
		[InlineData(SecurityMode.None, MailClientAuthenticationMethod.ClearText)]
		[InlineData(SecurityMode.None, MailClientAuthenticationMethod.Plain)]
		[InlineData(SecurityMode.Explicit, MailClientAuthenticationMethod.Login)]
		[InlineData(SecurityMode.Explicit, MailClientAuthenticationMethod.CramMD5)]
		[InlineData(SecurityMode.Implicit, MailClientAuthenticationMethod.DigestMD5)]
		[InlineData(SecurityMode.Implicit, MailClientAuthenticationMethod.Auto)]
		public void ConnectsAndLogsIn(SecurityMode security, MailClientAuthenticationMethod method)
		{
			var imap = new ImapClient();
			imap.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
			imap.Connect(servers.Host, security == SecurityMode.Implicit ? servers.ImapsPort : servers.ImapPort, security);
			// Connected but not authenticated: commands that need a login fail before anything is
			// sent, with the NotLoggedIn message.
			Assert.Equal(ImapStrings.NotLoggedIn, Assert.Throws<InvalidOperationException>(() => imap.ListMailboxes()).Message);
			// The order is asserted exactly, so a change in how the client orders the advertised
			// methods breaks this row.
			Assert.Equal(new[] { MailClientAuthenticationMethod.DigestMD5, MailClientAuthenticationMethod.CramMD5, MailClientAuthenticationMethod.Plain, MailClientAuthenticationMethod.Login, MailClientAuthenticationMethod.ClearText }, imap.SupportedAuthenticationMethods);

			// A refused password surfaces as a protocol error. The same connection then accepts
			// the right password, so a failed attempt leaves the session usable.
			var wrong = Assert.Throws<ImapException>(() => imap.Authenticate(servers.User, "wrong", MailClientAuthenticationMethod.Plain));
			Assert.Equal(MailClientExceptionStatus.ProtocolError, wrong.Status);
			imap.Authenticate(servers.User, servers.Password, method);
			Assert.Contains(imap.ListMailboxes(), m => m.Name == "INBOX");
			imap.Disconnect();
			// After Disconnect, the same call reports NotConnected rather than NotLoggedIn.
			Assert.Equal(ImapStrings.NotConnected, Assert.Throws<InvalidOperationException>(() => imap.ListMailboxes()).Message);
		}

		[Fact]
		public void FoldersAreListedAndSelected()
		{
			Fill();
			using (ImapClient imap = Login())
			{
				// Search needs a selected folder, even when logged in.
				Assert.Equal(ImapStrings.NoFolderSelected, Assert.Throws<InvalidOperationException>(() => imap.Search(ImapCriterion.All)).Message);
				Mailbox[] folders = imap.ListMailboxes();
				// Names are sorted before comparing, so the order in which the server lists
				// folders does not matter.
				Assert.Equal(new[] { "Archive", "INBOX" }, folders.Select(f => f.Name).OrderBy(n => n));
				Assert.Equal(".", folders[0].LevelsDelimiter);
				// A folder that was only listed has no permanent flags yet. Reading them throws
				// until the folder is selected.
				Assert.Throws<InvalidOperationException>(() => folders[0].PermanentFlags);

				Mailbox inbox = imap.SelectFolder("INBOX");
				// SelectFolder returns the object it stores as CurrentFolder, so later count
				// changes show up on it.
				Assert.Same(inbox, imap.CurrentFolder);
				Assert.Equal(3, inbox.MessageCount);
				Assert.Equal(ImapMessageFlags.Answered | ImapMessageFlags.Deleted | ImapMessageFlags.Draft | ImapMessageFlags.Flagged | ImapMessageFlags.Seen, inbox.SupportedFlags);
				Assert.True((inbox.PermanentFlags & ImapMessageFlags.Keywords) != 0);
				// Selecting Archive replaces INBOX as the current folder. Archive was created
				// empty by Fill.
				Assert.Equal(0, imap.SelectFolder("Archive").MessageCount);
			}
		}

		// The README's example: connect, log in, search, download; then criteria joined with &, |
		// and not, dates, sizes and non-ASCII text.
		[Fact]
		public void SearchFindsMessagesAndTheyAreDownloaded()
		{
			Fill();
			string folder = Path.Combine(Path.GetTempPath(), "imap-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			try
			{
				using (var imap = new ImapClient())
				{
					imap.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
					imap.Connect(servers.Host, servers.ImapPort, SecurityMode.Explicit);
					imap.Authenticate(servers.User, servers.Password, MailClientAuthenticationMethod.Auto);
					imap.SelectFolder("INBOX");
					// Of the three fresh, unseen messages, only message 1 has that subject, so
					// found holds one ID.
					ImapMessageIdSet found = imap.Search(ImapCriterion.SubjectHas("Grüße") & ImapCriterion.NotSeen);
					if (found.Count > 0)
						foreach (ImapMessage message in imap.ListMessages(found, EnvelopeParts.UniqueId | EnvelopeParts.Envelope))
							imap.DownloadMessage(message.UniqueId, Path.Combine(folder, message.UniqueId + ".eml"));
					imap.Disconnect();
				}

				var read = new MailMessage();
				read.Load(Directory.GetFiles(folder).Single());
				Assert.Equal("Grüße aus Köln", read.Subject);
				Assert.Equal("Hallo Welt, schöne Grüße", read.BodyText);
			}
			finally
			{
				Directory.Delete(folder, true);
			}

			using (ImapClient imap = Login())
			{
				imap.SelectFolder("INBOX");
				Func<ImapCriterion, string> search = criterion => imap.Search(criterion).ToString();
				DateTime today = DateTime.Today;
				// Messages 2 and 3 come from those two senders, and all three arrived today,
				// inside the one-day window either side. The result is "2,3".
				Assert.Equal("2,3", search((ImapCriterion.From("ann@example.com") | ImapCriterion.From("bob@example.com")) & ImapCriterion.ArrivedBetween(today.AddDays(-1), today.AddDays(1))));
				// Excluding message 2's sender leaves 1 and 3. Both are plain short messages
				// inside the 10 to 1000 byte range.
				Assert.Equal("1,3", search(ImapCriterion.NotFrom("ann@example.com") & ImapCriterion.SizeBetween(10, 1000)));
				// Only message 2 carries the 300-byte attachment, which pushes it past 1000 bytes.
				// No body contains the other word, so the OR adds nothing.
				Assert.Equal("2", search(ImapCriterion.SizeBetween(1000, 100000) | ImapCriterion.BodyContains("niemand")));
				// The From search matches the non-ASCII display name of message 1.
				Assert.Equal("1", search(ImapCriterion.From("Müller")));
				// No message was sent in a range far in the past, and an empty set prints as an
				// empty string.
				Assert.Equal("", search(ImapCriterion.SentBetween(new DateTime(2001, 1, 1), new DateTime(2001, 2, 1))));
			}
		}

		[Fact]
		public void MessagesAreListedAndSorted()
		{
			Fill();
			using (ImapClient imap = Login())
			{
				imap.SelectFolder("INBOX");
				ImapMessageCollection messages = imap.ListMessages(EnvelopeParts.SequenceNumber | EnvelopeParts.UniqueId | EnvelopeParts.Flags | EnvelopeParts.Size | EnvelopeParts.Envelope | EnvelopeParts.BodyStructure | EnvelopeParts.Bodies);
				// The subjects sort as G, P, R, so the order becomes messages 1, 3, 2. Both the
				// UIDs and the sequence numbers show this.
				messages.Sort(new ImapMessageComparer(ImapMessageComparisonMethod.Subject));
				Assert.Equal(new[] { "Grüße aus Köln", "Plain note", "Report" }, messages.Select(m => m.Subject));
				Assert.Equal(new[] { "1", "3", "2" }, messages.Select(m => m.UniqueId));
				Assert.Equal(new[] { 1, 3, 2 }, messages.Select(m => m.SequenceNumber));

				ImapMessage first = messages[0], report = messages[2];
				Assert.Equal("Jörg Müller <joerg@example.com>", first.From.ToString());
				Assert.Equal(servers.Address(servers.User), first.To[0].Address);
				Assert.Equal("Hallo Welt, schöne Grüße", first.BodyText);
				Assert.False(first.HasBodyHtml);
				// A freshly delivered message carries only Recent.
				Assert.Equal(ImapMessageFlags.Recent, first.Flags);
				// The size counts the encoded attachment, so it exceeds the 300 raw bytes.
				Assert.True(report.Size > AttachedData.Length);
				Assert.Equal("see attached", report.BodyText);
				Assert.Equal("<p>see <b>attached</b></p>", report.BodyHtml);
				Assert.True(report.HasAttachment);
				Assert.Equal("data.bin", report.GetParts().Single(p => p.Kind == ImapMessagePartKind.Attachment).FileName);

				messages = imap.ListMessages(new ImapMessageIdSet("2"), EnvelopeParts.UniqueId | EnvelopeParts.Size);
				Assert.Equal(report.Size, messages.Find("2").Size);
				Assert.Equal(0, messages[0].SequenceNumber);
				Assert.False(messages[0].HasBodyText);
			}
		}

		[Fact]
		public void MessageAndPartAreDownloaded()
		{
			Fill();
			string file = Path.GetTempFileName();
			try
			{
				using (ImapClient imap = Login())
				{
					imap.SelectFolder("INBOX");
					// The body structure must be fetched so that GetParts can find the
					// attachment's part ID.
					ImapMessage report = imap.ListMessages(new ImapMessageIdSet("2"), EnvelopeParts.UniqueId | EnvelopeParts.Size | EnvelopeParts.BodyStructure)[0];
					var whole = new MemoryStream();
					// Both download overloads return the byte count, which equals the server's
					// size. The two copies are then compared byte for byte.
					Assert.Equal(report.Size, imap.DownloadMessage("2", whole));
					Assert.Equal(report.Size, imap.DownloadMessage("2", file));
					Assert.Equal(whole.ToArray(), File.ReadAllBytes(file));
					var read = new MailMessage();
					read.Load(new MemoryStream(whole.ToArray()));
					Assert.Equal("Report", read.Subject);

					var part = new MemoryStream();
					imap.DownloadMessagePart("2", report.GetParts().Single(p => p.Kind == ImapMessagePartKind.Attachment).Id, part);
					// The downloaded part equals the original bytes, so the part download returns
					// decoded content rather than the transfer encoding.
					Assert.Equal(AttachedData, part.ToArray());
					// UID 9 does not exist, and the server's refusal becomes a protocol error.
					Assert.Equal(MailClientExceptionStatus.ProtocolError, Assert.Throws<ImapException>(() => imap.DownloadMessage("9", new MemoryStream())).Status);
				}
			}
			finally
			{
				File.Delete(file);
			}
		}

		[Fact]
		public void MessagesAreUploadedFlaggedCopiedAndPurged()
		{
			Fill();
			using (ImapClient imap = Login())
			{
				byte[] note = Encoding.ASCII.GetBytes(Compose("carol@example.com", "Draft", "draft text", null, null));
				// The upload goes to INBOX before it is selected. The returned UID is "4",
				// following the three delivered messages.
				string uid = imap.UploadMessage("INBOX", new MemoryStream(note), ImapMessageFlags.Seen | ImapMessageFlags.Draft);
				Assert.Equal("4", uid);
				Mailbox inbox = imap.SelectFolder("INBOX");
				Assert.Equal(4, inbox.MessageCount);
				var set = new ImapMessageIdSet(uid);
				Func<ImapMessage> read = () => imap.ListMessages(set, EnvelopeParts.UniqueId | EnvelopeParts.Flags)[0];
				// Recent is masked out so that only the flags the test set are compared.
				Func<ImapMessageFlags> flags = () => read().Flags & ~ImapMessageFlags.Recent;
				Assert.Equal(ImapMessageFlags.Seen | ImapMessageFlags.Draft, flags());

				imap.AddMessageFlags(set, ImapMessageFlags.Flagged, "$Done", "Work");
				imap.RemoveMessageFlags(set, ImapMessageFlags.Draft, "Work");
				// Flagged was added and Draft removed. Of the two keywords only "$Done" remains,
				// and the Keywords bit marks that at least one keyword is present.
				Assert.Equal(ImapMessageFlags.Seen | ImapMessageFlags.Flagged | ImapMessageFlags.Keywords, flags());
				Assert.Equal(new[] { "$Done" }, read().GetKeywords());
				// Recent cannot be set by a client, so the call is refused before anything is
				// sent.
				Assert.Throws<ArgumentException>(() => imap.AddMessageFlags(set, ImapMessageFlags.Recent));

				imap.CopyMessages(new ImapMessageIdSet("1", "4"), "Archive");
				// UIDs 1 and 2 are only marked deleted here, and the count does not change yet.
				imap.DeleteMessages(new ImapMessageIdSet("1", "2"));
				// Expunging by set removes only UID 2 of the two deleted messages, so 4 becomes 3.
				// The plain Purge below removes UID 1, leaving 2.
				imap.Purge(new ImapMessageIdSet("2"));
				Assert.Equal(3, inbox.MessageCount);
				imap.Purge();
				Assert.Equal(2, inbox.MessageCount);
				// Search returns UIDs: the survivors have sequence numbers 1 and 2 but print as
				// "3,4".
				Assert.Equal("3,4", imap.Search(ImapCriterion.All).ToString());
				Assert.Equal(2, imap.SelectFolder("Archive").MessageCount);
				// The Archive holds the copies of UIDs 1 and 4, in that order.
				Assert.Equal(new[] { "Grüße aus Köln", "Draft" }, imap.ListMessages(EnvelopeParts.Envelope).Select(m => m.Subject));
			}
		}

		[Fact]
		public void CompressedSessionListsAndDownloads()
		{
			Fill();
			using (ImapClient imap = Login(SecurityMode.Implicit))
			{
				// Compression is switched on after TLS and login. Every later command and download
				// goes through the compressed stream.
				imap.EnableCompression();
				Assert.Equal(2, imap.ListMailboxes().Length);
				imap.SelectFolder("INBOX");
				var output = new MemoryStream();
				imap.DownloadMessage("2", output);
				var read = new MailMessage();
				read.Load(new MemoryStream(output.ToArray()));
				var attachment = new MemoryStream();
				read.Attachments[0].GetContentStream().CopyTo(attachment);
				Assert.Equal(AttachedData, attachment.ToArray());
				imap.Disconnect();
			}
		}

		// A peer that accepts and never answers: the greeting wait, or the TLS handshake's, reaches the transport's checks.
		[Theory]
		[InlineData(SecurityMode.None)]
		[InlineData(SecurityMode.Implicit)]
		public void AbortAndTimeoutStopAWaitAndOneOperationRunsAtATime(SecurityMode security)
		{
			// Port 0 lets the system choose a free port, which is read back from LocalEndpoint.
			var silent = new TcpListener(IPAddress.Loopback, 0);
			var accepted = new System.Collections.Generic.List<TcpClient>();
			silent.Start();
			try
			{
				int port = ((IPEndPoint) silent.LocalEndpoint).Port;
				Exception failure = null;
				// Runs Connect on a background thread and stores any exception in failure. It then
				// accepts the TCP connection, so the client is left waiting for a greeting or a
				// TLS handshake that never comes. Accepted sockets are kept so the finally block
				// can close them.
				Func<ImapClient, Thread> connect = client =>
				{
					var thread = new Thread(() => failure = Record.Exception(() => client.Connect("127.0.0.1", port, security))) { IsBackground = true };
					thread.Start();
					accepted.Add(silent.AcceptTcpClient());
					return thread;
				};

				var watch = Stopwatch.StartNew();
				// With a 1-second timeout the thread must end within 10 seconds, after between 1
				// and 5 seconds of waiting. failure is read only after Join.
				Assert.True(connect(new ImapClient { Timeout = 1000 }).Join(10000));
				Assert.Equal(MailClientExceptionStatus.Timeout, Assert.IsType<ImapException>(failure).Status);
				Assert.InRange(watch.ElapsedMilliseconds, 1000, 5000);

				// With Timeout 0 the wait does not end by time, so only Abort can stop it.
				var imap = new ImapClient { Timeout = 0 };
				Thread running = connect(imap);
				// A second call on the same client while the first Connect is still waiting is
				// refused with OperationPending.
				Assert.Equal(ImapStrings.OperationPending, Assert.Throws<InvalidOperationException>(() => imap.Connect("127.0.0.1", port, SecurityMode.None)).Message);
				imap.Abort();
				Assert.True(running.Join(5000));
				Assert.Equal(MailClientExceptionStatus.OperationAborted, Assert.IsType<ImapException>(failure).Status);
				// An aborted Connect leaves the client disconnected.
				Assert.Equal(ImapStrings.NotConnected, Assert.Throws<InvalidOperationException>(() => imap.Disconnect()).Message);
			}
			finally
			{
				accepted.ForEach(client => client.Close());
				silent.Stop();
			}
		}

		// DIGEST-MD5: a server response (rspauth) that does not match, or a challenge without nonce,
		// is refused (null), which the clients report as a bad DIGEST-MD5 response. APOP: RFC 1939's
		// example.
		[Fact]
		public void SaslRefusesBadDigestChallengesAndDigestsApop()
		{
			// Encodes a challenge the way a server sends it, as base64 of UTF-8 text. It returns
			// what the SASL state produces next, or null when the challenge is refused.
			Func<MailAuthentication, string, string> next = (sasl, text) => sasl.Next(Convert.ToBase64String(Encoding.UTF8.GetBytes(text)));
			var digest = new MailAuthentication(MailClientAuthenticationMethod.DigestMD5, "chris", "secret", "imap", "elwood.innosoft.com");
			// The first challenge carries a nonce, so a response is produced. The next step then
			// checks the server's rspauth against it.
			Assert.NotNull(next(digest, "realm=\"elwood.innosoft.com\",nonce=\"OA6MG9tEQGm2hh\",qop=\"auth\",algorithm=md5-sess,charset=utf-8"));
			Assert.Null(next(digest, "rspauth=0123456789abcdef0123456789abcdef"));
			Assert.Null(next(new MailAuthentication(MailClientAuthenticationMethod.DigestMD5, "chris", "secret", "imap", "h"), "realm=\"x\",qop=\"auth\""));

			// The APOP digest of the timestamp and password must equal the expected hex string.
			Assert.Equal("c4c9334bac560ecc979e58001b3e22fb", MailAuthentication.Apop("<1896.697170952@dbc.mtview.ca.us>", "tanstaaf"));
		}
	}
}

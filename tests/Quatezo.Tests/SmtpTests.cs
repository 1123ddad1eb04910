/*
 * Runs the SMTP client against the shared mail server fixture: each test connects through the
 * Connect helper with a chosen port and security mode, then sends or issues commands. Delivery is
 * checked by asking the fixture to wait for a message in a user's mailbox, matched on a fresh
 * Token or Message-ID, and read back through Parse and Content. One test runs code in a second
 * AppDomain, passing values in before DoCallBack and out after it through domain data slots.
 * Temporary files and folders are removed in finally blocks.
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
	// The SMTP jobs against the Postfix of the mail fixture, which delivers by LMTP into its Dovecot: what is sent is
	// read back from the users' maildirs.
	[Collection(MailServers.Collection)]
	public class SmtpTests
	{
		/// <summary>
		/// Shared by every test in the collection; supplies the host, ports, users, addresses and
		/// WaitForMessage.
		/// </summary>
		private readonly MailServers servers;

		public SmtpTests(MailServers servers)
		{
			this.servers = servers;
		}

		private SmtpClient Connect(int port, SecurityMode security)
		{
			var client = new SmtpClient();
			// Any server certificate is accepted, so the Explicit and Implicit modes can complete
			// TLS against the fixture; the caller owns the returned connected client and disposes
			// it.
			client.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
			client.Connect(servers.Host, port, security);
			return client;
		}

		private static MailMessage Parse(string raw)
		{
			var message = new MailMessage();
			// Turns the raw text that WaitForMessage returns back into headers, bodies and
			// attachments, so delivered messages can be compared field by field.
			message.Load(new MemoryStream(Encoding.UTF8.GetBytes(raw)));
			return message;
		}

		private static byte[] Content(AttachmentBase part)
		{
			var bytes = new MemoryStream();
			// Reads the whole decoded content stream, so attachment bytes can be compared with
			// what was sent.
			part.GetContentStream().CopyTo(bytes);
			return bytes.ToArray();
		}

		private static string Token()
		{
			// The "N" format gives 32 hex digits without hyphens; a new value per send lets a
			// subject or file name match just one message in mailboxes that other tests also fill.
			return Guid.NewGuid().ToString("N");
		}

		[Fact]
		public void ConnectsPlainWithStartTlsAndOverTlsAndAuthenticates()
		{
			// The transport's method handles find every public method they name.
			Assert.All(typeof(SmtpClientMethods).GetFields(BindingFlags.Public | BindingFlags.Static), field => Assert.NotNull(field.GetValue(null)));

			// Covers no TLS on the plain port, STARTTLS on the plain port, TLS from the start on
			// the smtps port, and Auto, where the client picks the mechanism.
			var cases = new[]
			{
				(servers.SmtpPort, SecurityMode.None, MailClientAuthenticationMethod.Plain),
				(servers.SmtpPort, SecurityMode.Explicit, MailClientAuthenticationMethod.Login),
				(servers.SmtpsPort, SecurityMode.Implicit, MailClientAuthenticationMethod.CramMD5),
				(servers.SmtpPort, SecurityMode.Explicit, MailClientAuthenticationMethod.Auto),
			};
			foreach (var (port, security, method) in cases)
			{
				using (SmtpClient client = Connect(port, security))
				{
					client.Authenticate(servers.User, servers.Password, method);
					client.Disconnect();
				}
			}

			using (SmtpClient client = Connect(servers.SmtpPort, SecurityMode.Explicit))
			{
				// A wrong password makes the server answer 535, which surfaces as ProtocolError
				// with the reply text as the message.
				var error = Assert.Throws<SmtpException>(() => client.Authenticate(servers.User, "wrong", MailClientAuthenticationMethod.Plain));
				Assert.Equal(MailClientExceptionStatus.ProtocolError, error.Status);
				Assert.StartsWith("535", error.Message);
				// Through the system's security package: the fixture's servers offer no NTLM, Kerberos or Negotiate.
				error = Assert.Throws<SmtpException>(() => client.Authenticate(SspiAuthenticationMethod.Ntlm, null, servers.User, servers.Password, null));
				Assert.Equal(MailClientExceptionStatus.ProtocolError, error.Status);
				// Auto with no credentials also throws; its status is not checked.
				Assert.Throws<SmtpException>(() => client.Authenticate(SspiAuthenticationMethod.Auto, null, null, null, null));
				// The earlier failures must leave the same session able to log in.
				client.Authenticate(servers.User, servers.Password, MailClientAuthenticationMethod.Plain);
				client.Disconnect();
			}
		}

		[Fact]
		public void MessageWithBodiesAndAttachmentsIsSentAndReadsBack()
		{
			string host = servers.Host, user = servers.User, password = servers.Password;
			int port = servers.SmtpPort;
			// The byte cast wraps modulo 256 (i = 40 gives 280, stored as 24); since 7 and 256
			// share no factor, every byte value occurs, so the attachment must survive binary
			// encoding.
			byte[] binary = Enumerable.Range(0, 3000).Select(i => (byte) (i * 7)).ToArray();
			string file = Path.Combine(Path.GetTempPath(), "report-" + Token() + ".bin");
			File.WriteAllBytes(file, binary);
			string html = "<p>Grüße <b>aus</b> Köln</p>";
			try
			{
				// The README's example.
				var client = new SmtpClient();
				client.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true; // the test's own certificate
				client.Connect(host, port, SecurityMode.Explicit);
				client.Authenticate(user, password, MailClientAuthenticationMethod.Auto);
				var message = new MailMessage();
				message.From = "Jörg Müller <" + servers.Address(user) + ">";
				message.To = "\"Doe, Bob\" <" + servers.Address(servers.User2) + ">, Älice <" + servers.Address(user) + ">";
				message.Subject = "Grüße aus Köln";
				// A line starting with a dot checks that stuffing on the wire is undone on
				// delivery.
				message.BodyText = "Hello,\r\n.a line with a dot\r\nbye\r\n";
				message.AlternateViews.Add(new AlternateView(new MemoryStream(Encoding.UTF8.GetBytes(html)), "text/html"));
				message.Attachments.Add(new Attachment(file));
				message.Attachments.Add(new Attachment(new MemoryStream(Encoding.UTF8.GetBytes("notes ✓")), "nötes.txt", "text/plain"));
				client.Send(message);
				client.Disconnect();

				foreach (string recipient in new[] { user, servers.User2 })
				{
					// Each recipient's copy is found by the Message-ID the sent message carries.
					MailMessage read = Parse(servers.WaitForMessage(recipient, message.MessageId.ToString()));
					Assert.Equal("Grüße aus Köln", read.Subject);
					Assert.Equal("Jörg Müller", read.From[0].DisplayName);
					// A display name with a comma and one with non-ASCII letters must both survive
					// header encoding.
					Assert.Equal(new[] { "Doe, Bob", "Älice" }, read.To.Select(a => a.DisplayName));
					Assert.Equal("Hello,\r\n.a line with a dot\r\nbye\r\n", read.BodyText);
					Assert.Equal(html, read.BodyHtml);
					Assert.Equal(new[] { Path.GetFileName(file), "nötes.txt" }, read.Attachments.Select(a => a.Name));
					Assert.Equal(binary, Content(read.Attachments[0]));
					Assert.Equal("notes ✓", Encoding.UTF8.GetString(Content(read.Attachments[1])));
				}
			}
			finally
			{
				File.Delete(file);
			}
		}

		[Fact]
		public void OtherSendFormsGoAndRefusedRecipientsAreReported()
		{
			string alice = servers.Address(servers.User), bob = servers.Address(servers.User2);
			string folder = Path.Combine(Path.GetTempPath(), "smtp-" + Token());
			Directory.CreateDirectory(folder);
			try
			{
				using (SmtpClient client = Connect(servers.SmtpPort, SecurityMode.None))
				{
					// Another envelope than the header's: only bob gets it.
					string token = Token();
					var message = new MailMessage();
					message.From = alice;
					message.To = alice;
					message.Subject = token;
					// The envelope names alice as sender and only bob as recipient; the
					// Return-Path of bob's copy shows the envelope sender, not the header's From.
					client.Send(message, "Bounces <" + alice + ">", "Bob <" + bob + ">");
					Assert.Contains("Return-Path: <" + alice + ">", servers.WaitForMessage(servers.User2, token));

					token = Token();
					// The body read back must equal the fourth argument; the token travels as the
					// third and is what WaitForMessage finds.
					client.Send(alice, bob, token, "short text");
					Assert.Equal("short text", Parse(servers.WaitForMessage(servers.User2, token)).BodyText);

					// Raw messages go as they are, dot lines and all, to the recipients their header names.
					token = Token();
					// The Bcc header adds alice as a recipient, and the last line has no line
					// break.
					string raw = "From: " + alice + "\r\nTo: " + bob + "\r\nBcc: " + alice + "\r\nSubject: " + token + "\r\n\r\n.\r\n..two\r\nlast line without break";
					string path = Path.Combine(folder, "raw.eml");
					File.WriteAllText(path, raw);
					client.Send(path);
					// Stored copies use LF line ends; the lone dot and the ".." line arrive
					// unchanged, and the last line gains a break.
					Assert.EndsWith("\n.\n..two\nlast line without break\n", servers.WaitForMessage(servers.User2, token));
					// Alice gets her copy only through the Bcc header.
					Assert.Contains("Subject: " + token, servers.WaitForMessage(servers.User, token));
					token = Token();
					// The same raw text sent as a stream; the Replace puts the new token in front
					// of the old one in the subject.
					client.Send(new MemoryStream(Encoding.ASCII.GetBytes(raw.Replace("Subject: ", "Subject: " + token))));
					servers.WaitForMessage(servers.User2, token);

					// A refused recipient: reported, and the message is not sent unless the handler ignores it.
					var refused = new List<SmtpRejectedRecipientEventArgs>();
					client.RejectedRecipient += (sender, e) => refused.Add(e);
					token = Token();
					// The unknown address comes first and is refused with 550, which both throws
					// and raises the event with the recipient and the server's response.
					var error = Assert.Throws<SmtpException>(() => client.Send(alice, servers.UnknownAddress + ", " + bob, token, "x"));
					Assert.Equal(MailClientExceptionStatus.ProtocolError, error.Status);
					Assert.StartsWith("550", error.Message);
					Assert.Equal(servers.UnknownAddress, Assert.Single(refused).Recipient);
					Assert.Equal(550, refused[0].Response.Code);
					// Both handlers now run: the first records a second event, the second sets
					// Ignore, so the send goes on to bob while the To header still names the
					// refused address.
					client.RejectedRecipient += (sender, e) => e.Ignore = true;
					client.Send(alice, servers.UnknownAddress + ", " + bob, token, "x");
					Assert.Equal(2, refused.Count);
					Assert.Contains("To: " + servers.UnknownAddress, servers.WaitForMessage(servers.User2, token));
					client.Disconnect();
				}
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void VerifyEnhancedTurnKeepAliveAndRawCommandsWork()
		{
			using (SmtpClient client = Connect(servers.SmtpPort, SecurityMode.None))
			{
				Assert.True(client.Verify(servers.Address(servers.User)));
				Assert.False(client.Verify(servers.UnknownAddress));
				client.EnhancedTurn(servers.Domain);
				client.KeepAlive();
				// ReadResponse hands back error replies such as this 500 instead of throwing; this
				// server adds the enhanced code 5.5.2.
				client.SendCommand("HELP");
				SmtpResponse response = client.ReadResponse();
				Assert.Equal(500, response.Code);
				Assert.StartsWith("500 5.5.2 ", response.RawResponse);
				client.SendCommand("EHLO test.example");
				response = client.ReadResponse();
				Assert.Equal(250, response.Code);
				// A reply over several lines has its lines joined with "\n" in Description, so
				// ETRN sits between two line breaks.
				Assert.Contains("\nETRN\n", response.Description);
				client.Disconnect();
			}
		}

		// In a domain of its own: once a System.Web context exists in a process (the SAML binding tests make one),
		// Mono reads configuration sections from the web configuration instead.
		private static void SendByDefaultOptions()
		{
			// Default is read from the configuration file of the domain this runs in.
			SmtpSendOptions options = SmtpSendOptions.Default;
			// Results go back as strings through domain data, since this static method runs in the
			// other domain.
			AppDomain.CurrentDomain.SetData("read", options.ServerName + ":" + options.ServerPort + " " + options.UserName + "/" + options.Password + " from " + options.From);
			var message = new MailMessage();
			message.From = "alice@example.test";
			message.To = "bob@example.test";
			message.Subject = (string) AppDomain.CurrentDomain.GetData("subject");
			// The pickup directory must exist before Send writes the message file into it.
			Directory.CreateDirectory(options.PickupDirectoryPath);
			SmtpClient.Send(message, options);
			// The full path lets the calling domain find and delete the directory.
			AppDomain.CurrentDomain.SetData("pickup", Path.GetFullPath(options.PickupDirectoryPath));
		}

		[Fact]
		public void SendOptionsComeFromAppConfigAndPickupDirectoryGetsTheFile()
		{
			// The test assembly's App.config names a server, a user, a sender and a pickup directory.
			string token = Token();
			AppDomainSetup setup = AppDomain.CurrentDomain.SetupInformation;
			// Same application base and configuration file, so the new domain reads the same
			// App.config without the state of the domain the tests run in.
			AppDomain domain = AppDomain.CreateDomain("smtp-options", null, new AppDomainSetup { ApplicationBase = setup.ApplicationBase, ConfigurationFile = setup.ConfigurationFile });
			try
			{
				domain.SetData("subject", token);
				domain.DoCallBack(SendByDefaultOptions);
				Assert.Equal("smtp.example.test:2525 config-user/config-secret from config@example.test", domain.GetData("read"));
				string pickup = (string) domain.GetData("pickup");
				try
				{
					MailMessage written = new MailMessage();
					// Sending by these options must leave exactly one file in the pickup
					// directory.
					written.Load(Assert.Single(Directory.GetFiles(pickup)));
					Assert.Equal(token, written.Subject);
				}
				finally
				{
					Directory.Delete(pickup, true);
				}
			}
			finally
			{
				// Unloading in finally frees the domain even when an assertion fails.
				AppDomain.Unload(domain);
			}

			// Through a server, logged in, from the options' sender.
			var message = new MailMessage();
			message.From = servers.Address(servers.User);
			message.To = servers.Address(servers.User2);
			message.Subject = token;
			message.BodyText = "by options";
			// These options name the server and login directly; their From becomes the envelope
			// sender, as the Return-Path showing User2's address proves.
			var network = new SmtpSendOptions { ServerName = servers.Host, ServerPort = servers.SmtpPort, UserName = servers.User, Password = servers.Password, From = servers.Address(servers.User2) };
			SmtpClient.Send(message, network);
			Assert.Contains("Return-Path: <" + network.From + ">", servers.WaitForMessage(servers.User2, token));
		}

		[Fact]
		public void ProgressIsReportedWhileSending()
		{
			var message = new MailMessage();
			message.From = servers.Address(servers.User);
			message.To = servers.Address(servers.User2);
			message.Subject = Token();
			// 100000 zero bytes make the data long enough for many progress events.
			message.Attachments.Add(new Attachment(new MemoryStream(new byte[100000]), "zeros.bin", "application/octet-stream"));
			var events = new List<SmtpProgressEventArgs>();
			using (SmtpClient client = Connect(servers.SmtpPort, SecurityMode.Explicit))
			{
				client.TransferProgress += (sender, e) => events.Add(e);
				client.Send(message);
				client.Disconnect();
			}
			Assert.True(events.Count > 10, events.Count.ToString());
			Assert.All(events, e => Assert.Equal(MailClientTransferState.Sending, e.State));
			// The increments of all events must add up to the final total.
			Assert.Equal(events.Select(e => e.BytesSinceLastEvent).Sum(), events.Last().BytesTransferred);
			// DataLength exceeds the raw 100000 bytes because encoding and headers add to it.
			Assert.True(events.Last().BytesTransferred >= events.Last().DataLength && events.Last().DataLength > 100000);
			Assert.Equal(100, events.Last().Percentage);
			// The middle event below 100 shows that progress was reported gradually.
			Assert.True(events[events.Count / 2].Percentage < 100);
		}
	}
}

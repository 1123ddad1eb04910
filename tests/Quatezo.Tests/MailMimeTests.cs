/*
 * Unit tests of the MIME model and the IMAP helpers, run without a server. A composed message is
 * saved and loaded back, a hand-written message with many formats is parsed, and multipart/signed
 * content is shown to survive rewriting. Table-driven theories cover encoded words, address lists,
 * dates, quoted-printable streams, modified UTF-7 folder names, sequence sets and search-key
 * rendering. A FETCH response is parsed and fed into ImapMessageCollection step by step. Reload
 * and Content are shared helpers, and Run drives the coder streams.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Quatezo.Net.Mail;
using Xunit;

namespace Quatezo.Tests
{
	// The MIME model under the mail clients: a message composed, written and read back; a message
	// from elsewhere read; signed content kept byte for byte; and the rules the jobs rest on.
	public class MailMimeTests
	{
		/// <summary>
		/// Saves the message, returns the exact bytes through written and loads them into a new
		/// MailMessage. Callers check both the wire form and the parsed result.
		/// </summary>
		private static MailMessage Reload(MailMessage message, out byte[] written)
		{
			var stream = new MemoryStream();
			message.Save(stream);
			written = stream.ToArray();
			var read = new MailMessage();
			read.Load(new MemoryStream(written));
			return read;
		}

		/// <summary>
		/// Copies the part's decoded content into an array for comparison.
		/// </summary>
		private static byte[] Content(AttachmentBase part)
		{
			var bytes = new MemoryStream();
			part.GetContentStream().CopyTo(bytes);
			return bytes.ToArray();
		}

		[Fact]
		public void ComposedMessageIsWrittenAsMimeAndReadsBack()
		{
			string folder = Path.Combine(Path.GetTempPath(), "mime-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			try
			{
				byte[] binary = Enumerable.Range(0, 256).Select(i => (byte) i).ToArray();
				string file = Path.Combine(folder, "data.bin");
				File.WriteAllBytes(file, binary);
				// The text has a line over 76 characters (needs soft breaks), trailing spaces, a
				// line that is only ".", and a line starting with "From ". Each must come back
				// exactly.
				string text = "Hello,\r\nthis body has ümlauts and a line much longer than the seventy-six characters a line may have.\r\nTrailing spaces  \r\n.\r\nFrom here on\r\n";
				string html = "<p>Grüße <b>aus</b> Köln</p>";

				var message = new MailMessage();
				message.From = "Jörg Müller <joerg@example.com>";
				// The quoted display name contains a comma, which must not split it into two
				// addresses.
				message.To = "\"Doe, John\" <john@example.com>, ann@example.com";
				message.CC.Add(new MailAddress("zoe@example.com", "Zoë Ünal"));
				message.Bcc = "hidden@example.com";
				// The non-ASCII characters and the length force the subject into more than one
				// encoded word.
				message.Subject = "Grüße aus Köln – a subject long enough to need more than one encoded word";
				message.BodyText = text;
				message.AlternateViews.Add(new AlternateView(new MemoryStream(Encoding.UTF8.GetBytes(html)), "text/html"));
				message.Attachments.Add(new Attachment(file));
				// This attachment comes from a stream and has a non-ASCII name and content.
				message.Attachments.Add(new Attachment(new MemoryStream(Encoding.UTF8.GetBytes("notes ✓")), "nötes.txt", "text/plain"));

				byte[] written;
				MailMessage read = Reload(message, out written);

				// 7-bit, CRLF lines of at most 76 characters, no Bcc.
				Assert.All(written, b => Assert.True(b < 128));
				string wire = Encoding.ASCII.GetString(written);
				// The split is on CRLF only, so any bare LF left in a line fails the second check.
				Assert.All(wire.Split(new[] { "\r\n" }, StringSplitOptions.None), line => Assert.True(line.Length <= 76 && !line.Contains("\n"), line));
				Assert.DoesNotContain("hidden@example.com", wire);
				Assert.Contains("Content-Type: multipart/mixed", wire);

				Assert.Equal(message.Subject, read.Subject);
				Assert.Equal("Jörg Müller", read.From[0].DisplayName);
				Assert.Equal("joerg@example.com", read.From[0].Address);
				// To is listed before CC, each address as display name, bar, address.
				Assert.Equal(new[] { "Doe, John|john@example.com", "|ann@example.com", "Zoë Ünal|zoe@example.com" },
					read.To.Concat(read.CC).Select(a => a.DisplayName + "|" + a.Address));
				Assert.Equal(0, read.Bcc.Count);
				// The Message-ID and Date generated for the first message survive the round trip
				// unchanged.
				Assert.Equal(message.MessageId.ToString(), read.MessageId.ToString());
				Assert.Equal(message.Date.ToString(), read.Date.ToString());
				Assert.Equal(text, read.BodyText);
				Assert.Equal(html, read.BodyHtml);
				Assert.Equal(new[] { "data.bin", "nötes.txt" }, read.Attachments.Select(a => a.Name));
				Assert.Equal(binary, Content(read.Attachments[0]));
				Assert.Equal("notes ✓", Encoding.UTF8.GetString(Content(read.Attachments[1])));

				// Saved to a file and loaded again, an unchanged message is written the same way.
				string path = Path.Combine(folder, "message.eml");
				read.Save(path);
				var again = new MailMessage();
				again.Load(path);
				Reload(again, out byte[] rewritten);
				// wire is the first save, so this shows that nothing added at save time differs
				// between the two saves.
				Assert.Equal(wire, Encoding.ASCII.GetString(rewritten));
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}

		// Written by hand as another mailer would: LF lines, folded encoded words, a group, a
		// comment as display name, quoted-printable and base64 parts, a nested multipart, an RFC
		// 2231 file name, preamble and epilogue.
		private const string Foreign = @"Return-Path: <sender@example.org>
Received: from mail.example.org (mail.example.org [192.0.2.1])
	by mx.example.com with ESMTP id abc123;
	Tue, 1 Jul 2003 10:52:40 +0200
From: =?iso-8859-1?Q?Andr=E9?= Pirard <PIRARD@vm1.ulg.ac.be>
To: Team: =?utf-8?B?w4lsb2RpZQ==?= <elodie@example.com>, bob@example.com (Bob Smith);,
 ""Doe, Jane"" <jane@example.com>
Subject: =?utf-8?Q?Gr=C3=BC=C3=9Fe?=
 =?utf-8?B?IGF1cyBLw7Zsbg==?= and more
Date: Tue, 1 Jul 2003 10:52:37 +0200 (CEST)
Message-ID: <20030701105237.GA1234@example.org>
In-Reply-To: <a1@example.org>
	<a2@example.org>
X-Mailer: =?utf-8?Q?kept_as_is?=
MIME-Version: 1.0
Content-Type: multipart/mixed;
 boundary=""outer""

This is a multi-part message in MIME format.
--outer
Content-Type: multipart/alternative; boundary=inner

--inner
Content-Type: text/plain; charset=iso-8859-1
Content-Transfer-Encoding: quoted-printable

Caf=E9 cr=E8me, soft=
 break and a trailing space=20
--inner
Content-Type: text/html; charset=""utf-8""
Content-Transfer-Encoding: base64

PHA+Q2Fm
w6k8L3A+
--inner--
--outer
Content-Type: application/octet-stream
Content-Transfer-Encoding: base64
Content-Disposition: attachment;
 filename*=utf-8''r%C3%A9sum%C3%A9.bin

AAECAwQF/w==
--outer--
epilogue
";

		[Fact]
		public void MessageFromElsewhereIsRead()
		{
			var parsed = new MimeMessage();
			parsed.Load(new MemoryStream(Encoding.ASCII.GetBytes(Foreign)));
			// Adjacent encoded words separated only by folding whitespace join without that
			// whitespace. The space in the output comes from inside the second word.
			Assert.Equal("Grüße aus Köln and more", parsed.Subject);
			Assert.Equal("André Pirard|PIRARD@vm1.ulg.ac.be", parsed.From[0].DisplayName + "|" + parsed.From[0].Address);
			// The group name is dropped. The trailing comment becomes the display name of an
			// address that has none, and the quoted name prints without quotes.
			Assert.Equal("Élodie <elodie@example.com>, Bob Smith <bob@example.com>, Doe, Jane <jane@example.com>", parsed.To.ToString());
			// The +0200 offset is taken away, so 10:52:37 local becomes 08:52:37 universal time,
			// and the offset is kept separately. The parenthesized zone name is ignored.
			Assert.Equal(new DateTime(2003, 7, 1, 8, 52, 37), parsed.Date.UniversalTime);
			Assert.Equal(TimeSpan.FromHours(2), parsed.Date.TimeZone);
			Assert.Equal("<20030701105237.GA1234@example.org>", parsed.MessageId.ToString());
			// The folded In-Reply-To value is joined with a single space.
			Assert.Equal("<a1@example.org> <a2@example.org>", parsed.InReplyTo.ToString());
			// An unknown header keeps its raw value, and its encoded word is not decoded.
			Assert.Equal("=?utf-8?Q?kept_as_is?=", parsed.Headers["x-mailer"].Value);
			// The soft line break ending in "=" joins "soft" with the next line, whose leading
			// space remains. "=20" keeps the trailing space.
			Assert.Equal("Café crème, soft break and a trailing space ", parsed.BodyText);

			var message = new MailMessage();
			message.Load(new MemoryStream(Encoding.ASCII.GetBytes(Foreign)));
			Assert.Equal("Café crème, soft break and a trailing space ", message.BodyText);
			Assert.Equal("<p>Café</p>", message.BodyHtml);
			// The plain and HTML parts map to BodyText and BodyHtml, so no alternate view remains.
			// The RFC 2231 file name is decoded to its non-ASCII form.
			Assert.Empty(message.AlternateViews);
			Assert.Equal("résumé.bin", Assert.Single(message.Attachments).Name);
			Assert.Equal(new byte[] { 0, 1, 2, 3, 4, 5, 255 }, Content(message.Attachments[0]));

			// Headers only, as IMAP hands them over: the body is not split.
			var headers = new MimeMessage { LoadOptions = MimeLoadOptions.DoNotSplitParts };
			// The substring keeps everything up to the first blank line, plus its final LF. This
			// is the header block alone.
			headers.Load(new MemoryStream(Encoding.ASCII.GetBytes(Foreign.Substring(0, Foreign.IndexOf("\n\n", StringComparison.Ordinal) + 1))));
			Assert.Equal("Grüße aus Köln and more", headers.Subject);
			Assert.Null(headers.BodyText);
		}

		// The signed part of a multipart/signed message (here with odd spacing and LF lines) is
		// written back exactly as read while the message around it changes, and cannot be changed.
		[Fact]
		public void SignedContentIsKeptByteForByte()
		{
			// Odd spacing, tab folding, LF line ends and trailing spaces would all change if this
			// part were re-serialized, so a byte-for-byte match proves it was not.
			const string signed = "Content-Type:   multipart/alternative;\n\tboundary=alt\n\n--alt\nContent-Type: text/plain\n\nSigned  text \n--alt\nContent-Type: text/calendar\n\nBEGIN:VCALENDAR\n--alt--\n";
			string raw = "From: a@example.com\r\nSubject: original\r\nMIME-Version: 1.0\r\nContent-Type: multipart/signed; protocol=\"application/pkcs7-signature\"; micalg=sha-256; boundary=sig\r\n\r\n--sig\r\n"
				+ signed + "\r\n--sig\r\nContent-Type: application/pkcs7-signature; name=smime.p7s\r\nContent-Transfer-Encoding: base64\r\n\r\nMIIB\r\n--sig--\r\n";
			var message = new MailMessage();
			message.Load(new MemoryStream(Encoding.ASCII.GetBytes(raw)));
			Assert.Equal("Signed  text ", message.BodyText);
			// The signature part is not reported as an attachment, and the text comes from inside
			// the signed content.
			Assert.Empty(message.Attachments);
			AlternateView calendar = Assert.Single(message.AlternateViews);
			Assert.Equal("text/calendar", calendar.ContentType.MediaType);
			// Views inside signed content are read-only. Loading new content throws MailException.
			Assert.Throws<MailException>(() => calendar.LoadContentFromStream(new MemoryStream(new byte[1])));

			message.Subject = "changed";
			Reload(message, out byte[] written);
			string wire = Encoding.ASCII.GetString(written);
			Assert.Contains("Subject: changed\r\n", wire);
			// The signed bytes, with their LF lines, sit unchanged between CRLF boundaries, while
			// the changed Subject is written normally.
			Assert.Contains("\r\n--sig\r\n" + signed + "\r\n--sig\r\n", wire);

			// As S/MIME decryption will do: the signed message read on its own becomes the body of
			// another one, whose multipart/signed is then written from its parts.
			var content = new MimeMessage();
			content.Load(new MemoryStream(Encoding.ASCII.GetBytes(raw)));
			var outer = new MimeMessage();
			outer.Subject = "outer";
			// The loaded signed message becomes the body of a new message. The assertions show the
			// outer headers come first, followed by the content's multipart/signed type.
			outer.SetBody(content);
			var output = new MemoryStream();
			outer.WriteTo(output, true);
			wire = Encoding.ASCII.GetString(output.ToArray());
			Assert.StartsWith("Subject: outer\r\nContent-Type: multipart/signed;", wire);
			Assert.Contains("\r\n--sig\r\n" + signed + "\r\n--sig\r\n", wire);
		}

		[Theory]
		[InlineData("=?utf-8?B?R3LDvMOfZQ==?=", "Grüße")]
		[InlineData("=?iso-8859-1?q?this=20is_some=20text?=", "this is some text")]
		[InlineData("=?ISO-8859-1?Q?a?= =?ISO-8859-1?Q?b?=", "ab")]
		[InlineData("=?ISO-8859-1?Q?a?=\r\n\t =?ISO-8859-2?Q?_b?=", "a b")]
		[InlineData("=?ISO-8859-1?Q?a?= b", "a b")]
		[InlineData("(=?ISO-8859-1?Q?a?= =?ISO-8859-1?Q?b?=)", "(ab)")]
		[InlineData("=?utf-8?Q?=C3?= =?utf-8?Q?=BC?=", "ü")]
		[InlineData("=?koi8-r?B?8NLJ18XU?=", "Привет")]
		[InlineData("=?utf-8*en?Q?x_y?=", "x y")]
		[InlineData("=?x-unknown?Q?abc?= =?utf-8?Q?d?=", "=?x-unknown?Q?abc?= d")]
		[InlineData("=?utf-8?B?#?=", "=?utf-8?B?#?=")]
		[InlineData("no words =? here", "no words =? here")]
		public void EncodedWordsDecode(string text, string expected)
		{
			Assert.Equal(expected, MailHeader.DecodeMimeHeader(text));
		}

		[Theory]
		[InlineData("joe@example.com", "|joe@example.com")]
		[InlineData("Joe Q. Public <john.q.public@example.com>", "Joe Q. Public|john.q.public@example.com")]
		[InlineData("\"Giant; \\\"Big\\\" Box\" <sysservices@example.net>", "Giant; \"Big\" Box|sysservices@example.net")]
		[InlineData("A Group:Ed Jones <c@a.test>,joe@where.test,John <jdoe@one.test>;", "Ed Jones|c@a.test;|joe@where.test;John|jdoe@one.test")]
		[InlineData("Undisclosed recipients:;", "")]
		[InlineData("Pete(A nice \\) chap) <pete(his account)@silly.test(his host)>", "Pete|pete@silly.test")]
		[InlineData("joe@example.com (Joe Smith), ann@example.com", "Joe Smith|joe@example.com;|ann@example.com")]
		[InlineData("=?utf-8?Q?Zo=C3=AB?= <zoe@example.com>, \"Doe, John\" <john@example.com>", "Zoë|zoe@example.com;Doe, John|john@example.com")]
		[InlineData("<@route.test:joe@example.com>", "|joe@example.com")]
		[InlineData("\"joe@home\"@example.com", "|joe@home@example.com")]
		public void AddressListsParse(string text, string expected)
		{
			// Constructing a "To" header parses its text into a MailAddressCollection, which the
			// test reads through Value.
			var addresses = (MailAddressCollection) new MailHeader("To", text).Value;
			Assert.Equal(expected, string.Join(";", addresses.Cast<MailAddress>().Select(a => a.DisplayName + "|" + a.Address)));
		}

		[Theory]
		[InlineData("Tue, 1 Jul 2003 10:52:37 +0200", "2003-07-01 08:52:37", "Tue, 1 Jul 2003 10:52:37 +0200")]
		[InlineData("1 Jul 2003 10:52 -0130", "2003-07-01 12:22:00", "Tue, 1 Jul 2003 10:52:00 -0130")]
		[InlineData("Fri, 21 Nov 97 09:55:06 GMT", "1997-11-21 09:55:06", "Fri, 21 Nov 1997 09:55:06 +0000")]
		[InlineData("Thu, 13 Feb 1969 23:32:54 -0330 (Newfoundland Time)", "1969-02-14 03:02:54", "Thu, 13 Feb 1969 23:32:54 -0330")]
		[InlineData("Mon, 3 Mar 03 1:02:03 EST", "2003-03-03 06:02:03", "Mon, 3 Mar 2003 01:02:03 -0500")]
		[InlineData("17-Jul-1996 02:44:25 -0700", "1996-07-17 09:44:25", "Wed, 17 Jul 1996 02:44:25 -0700")]
		[InlineData("Tue Jul  1 10:52:37 2003", "2003-07-01 10:52:37", "Tue, 1 Jul 2003 10:52:37 +0000")]
		[InlineData("31 Feb 2003 10:00 +0000", null, null)]
		[InlineData("not a date", null, null)]
		public void DatesParse(string text, string universal, string written)
		{
			// The as cast yields null when the text is not a date, and the ?. calls pass that null
			// on to match the null expectations.
			var date = new MailHeader("Date", text).Value as MailDateTime;
			Assert.Equal(universal, date?.UniversalTime.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture));
			Assert.Equal(written, date?.ToString());
		}

		/// <summary>
		/// Writes the UTF-8 input through the coder stream wrapped around output. Close flushes
		/// anything the coder still holds, such as a pending soft break. MemoryStream.ToArray still
		/// works after the stream is closed.
		/// </summary>
		private static string Run(Func<Stream, Stream> coder, string input)
		{
			var output = new MemoryStream();
			Stream stream = coder(output);
			byte[] bytes = Encoding.UTF8.GetBytes(input);
			stream.Write(bytes, 0, bytes.Length);
			stream.Close();
			return Encoding.UTF8.GetString(output.ToArray());
		}

		// Decoding gives the text back; where canonical, encoding the text gives the encoded form.
		[Theory]
		[InlineData("plain text", "plain text", true)]
		[InlineData("1+1=2", "1+1=3D2", true)]
		[InlineData("café", "caf=C3=A9", true)]
		[InlineData("a \r\ntab\t \r\nend ", "a=20\r\ntab\t=20\r\nend=20", true)]
		[InlineData(".dot\r\nFrom me\r\n-", "=2Edot\r\n=46rom me\r\n=2D", true)]
		[InlineData("xxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxx", "xxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxx=\r\nxxxxx", true)]
		[InlineData("abcd", "ab=\r\ncd", false)]
		[InlineData("ab\r\ncd", "ab \t \r\ncd", false)]
		[InlineData("é", "=c3=a9", false)]
		[InlineData("a=4", "a=4", false)]
		[InlineData("a", "a=\r\n", false)]
		public void QuotedPrintable(string text, string encoded, bool canonical)
		{
			Assert.Equal(text, Run(output => new QuotedPrintableDecodingStream(output, true), encoded));
			if (canonical) Assert.Equal(encoded, Run(output => new QuotedPrintableEncodingStream(output, false, true), text));
		}

		[Theory]
		[InlineData("INBOX", "INBOX")]
		[InlineData("Entwürfe", "Entw&APw-rfe")]
		[InlineData("Tom & Jerry", "Tom &- Jerry")]
		[InlineData("~peter/mail/台北/日本語", "~peter/mail/&U,BTFw-/&ZeVnLIqe-")]
		public void ModifiedUtf7(string name, string encoded)
		{
			Assert.Equal(encoded, ImapUtils.EncodeModifiedUtf7(name));
			Assert.Equal(name, ImapUtils.DecodeModifiedUtf7(encoded));
		}

		[Theory]
		[InlineData("1:3,5", "1,2,3,5")]
		[InlineData("7", "7")]
		[InlineData("4:4,2", "4,2")]
		[InlineData("0", null)]
		[InlineData("3:1", null)]
		[InlineData("", null)]
		[InlineData("1,,2", null)]
		[InlineData("1:2:3", null)]
		[InlineData("x", null)]
		public void SequenceSetsParse(string set, string numbers)
		{
			if (numbers == null)
				Assert.Equal(MailClientExceptionStatus.ParsingError, Assert.Throws<ImapException>(() => ImapUtils.ParseSequenceSet(set)).Status);
			else
				Assert.Equal(numbers, string.Join(",", ImapUtils.ParseSequenceSet(set)));
		}

		public static IEnumerable<object[]> Criteria()
		{
			yield return new object[] { ImapCriterion.SubjectHas("hello world") & ImapCriterion.NotSeen, "SUBJECT \"hello world\" UNSEEN" };
			yield return new object[] { ImapCriterion.From("a@b.test") | ImapCriterion.To("c@d.test") | ImapCriterion.Cc("e@f.test"), "OR (OR (FROM a@b.test) (TO c@d.test)) (CC e@f.test)" };
			yield return new object[] { ImapCriterion.NotFrom("a@b.test") + ImapCriterion.Deleted, "NOT (FROM a@b.test) DELETED" };
			// Only the day is used. The start time of 13:00 is dropped, and the end date becomes
			// an exclusive BEFORE.
			yield return new object[] { ImapCriterion.ArrivedBetween(new DateTime(2024, 3, 5, 13, 0, 0), new DateTime(2024, 4, 1)), "SINCE 05-Mar-2024 BEFORE 01-Apr-2024" };
			// A range starting and ending on the same day collapses to a single SENTON.
			yield return new object[] { ImapCriterion.SentBetween(new DateTime(2024, 3, 5), new DateTime(2024, 3, 5, 23, 0, 0)), "SENTON 05-Mar-2024" };
			yield return new object[] { ImapCriterion.SizeBetween(100, 200), "LARGER 99 SMALLER 201" };
			yield return new object[] { ImapCriterion.SizeBetween(0, long.MaxValue), "ALL" };
			yield return new object[] { ImapCriterion.HasFlags(ImapMessageFlags.Answered | ImapMessageFlags.Seen), "ANSWERED SEEN" };
			yield return new object[] { ImapCriterion.DontHaveFlags(ImapMessageFlags.Recent), "OLD" };
			yield return new object[] { ImapCriterion.MessageSet(new ImapMessageIdSet("9", "3", "1", "2", "10")), "UID 1:3,9,10" };
			yield return new object[] { ImapCriterion.MessageSet(new ImapMessageIdSet(4, 5)) & ImapCriterion.Keyword("$Done"), "4,5 KEYWORD $Done" };
			// The quote in the value is escaped inside a quoted string.
			yield return new object[] { ImapCriterion.HeaderContains("X-Tag", "a\"b"), "HEADER X-Tag \"a\\\"b\"" };
			yield return new object[] { ImapCriterion.BodyContains("Grüße"), "BODY \"Grüße\"" };
		}

		[Theory]
		[MemberData(nameof(Criteria))]
		public void CriteriaWriteImapSearchKeys(ImapCriterion criterion, string search)
		{
			Assert.Equal(search, criterion.ToString());
		}

		[Fact]
		public void CriteriaRejectWhatImapCannotSearch()
		{
			// A system flag cannot be searched as a keyword. A header name with a space, an
			// inverted size range and an empty set are refused too.
			Assert.Throws<ArgumentException>(() => ImapCriterion.Keyword("\\Seen"));
			Assert.Throws<ArgumentException>(() => ImapCriterion.HeaderContains("X Tag", "a"));
			Assert.Throws<ArgumentException>(() => ImapCriterion.SizeBetween(5, 4));
			Assert.Throws<ArgumentException>(() => ImapCriterion.MessageSet(new ImapMessageIdSet()));
		}

		// A FETCH response as the IMAP client hands it over: parsed by ImapList (with a literal)
		// into ImapMessageCollection, envelope, body structure and header block read by the MIME
		// model; then a text part fetched and wrapped by ImapMessagePart.
		[Fact]
		public void FetchResponseFillsImapMessage()
		{
			byte[] header = Encoding.ASCII.GetBytes("Subject: =?utf-8?Q?Gr=C3=BC=C3=9Fe?=\r\nFrom: =?iso-8859-1?Q?Andr=E9?= <andre@example.org>\r\nTo: bob@example.com\r\nDate: Tue, 1 Jul 2003 10:52:37 +0200\r\nMessage-ID: <id1@example.org>\r\nX-Extra: yes\r\n\r\n");
			string text = "(UID 42 FLAGS (\\Seen $Label1) RFC822.SIZE 1234 INTERNALDATE \"17-Jul-1996 02:44:25 -0700\""
				+ " ENVELOPE (\"Tue, 1 Jul 2003 10:52:37 +0200\" \"=?utf-8?Q?Gr=C3=BC=C3=9Fe?=\" ((\"=?iso-8859-1?Q?Andr=E9?=\" NIL \"andre\" \"example.org\")) NIL NIL ((NIL NIL \"bob\" \"example.com\")) NIL NIL NIL \"<id1@example.org>\")"
				+ " BODY ((\"TEXT\" \"PLAIN\" (\"CHARSET\" \"utf-8\") NIL NIL \"QUOTED-PRINTABLE\" 12 1)(\"APPLICATION\" \"PDF\" (\"NAME\" \"a.pdf\") \"<c1@x>\" NIL \"BASE64\" 400) \"MIXED\")"
				+ " BODY[HEADER] {" + header.Length + "})";
			var response = new ImapResponse();
			response.AddLiteral(header);
			// The parsed text is one parenthesized list, which holds name and value items in
			// alternation.
			ImapList items = (ImapList) ImapList.Parse(text, response, Encoding.UTF8).GetItem(0);
			var parts = EnvelopeParts.UniqueId | EnvelopeParts.Flags | EnvelopeParts.Size | EnvelopeParts.InternalDate | EnvelopeParts.Envelope | EnvelopeParts.BodyStructure | EnvelopeParts.Headers | EnvelopeParts.Bodies;
			var messages = new ImapMessageCollection();
			for (int i = 0; i + 3 < items.Count; i += 2)
				messages.SetMessageData(7, items.GetString(i), items.GetItem(i + 1), (int) parts);

			ImapMessage message = messages.Find("42");
			// The message can be found both by the UID string and by the sequence number.
			Assert.Same(message, messages.Find(7));
			// A keyword sets the Keywords bit, while the keyword itself is listed by GetKeywords.
			Assert.Equal(ImapMessageFlags.Seen | ImapMessageFlags.Keywords, message.Flags);
			Assert.Equal(new[] { "$Label1" }, message.GetKeywords());
			Assert.Equal(1234, message.Size);
			// The -0700 offset is added back: 02:44:25 becomes 09:44:25 universal time.
			Assert.Equal(new DateTime(1996, 7, 17, 9, 44, 25), message.ReceivedDate.UniversalTime);
			Assert.Equal("Grüße", message.Subject);
			Assert.Equal("André <andre@example.org>", message.From.ToString());
			Assert.Equal("bob@example.com", message.To[0].Address);
			Assert.Equal("<id1@example.org>", message.MessageId.ToString());
			Assert.Equal(new DateTime(2003, 7, 1, 8, 52, 37), message.Date.UniversalTime);
			// The envelope supplies only its standard fields, so the extra header is absent until
			// the header block is fed.
			Assert.Null(message.Headers["X-Extra"]);
			Assert.Equal("BODY[HEADER]", items.GetString(items.Count - 2));
			messages.SetMessageData(7, items.GetString(items.Count - 2), items.GetItem(items.Count - 1), (int) parts);
			Assert.Equal("yes", message.Headers["X-Extra"].Value);
			Assert.Equal("Grüße", message.Subject);
			// After the header block is fed, the envelope values still hold, and GetRawHeaders
			// returns the literal's bytes unchanged.
			Assert.Equal(header, message.GetRawHeaders());

			ImapMessagePart[] found = message.GetParts();
			Assert.Equal(new[] { "1/3", "2/4" }, found.Select(p => p.Id));
			// The text part has no disposition and counts as None. The named PDF part counts as an
			// attachment.
			Assert.Equal("None,Attachment", string.Join(",", found.Select(p => p.Kind)));
			Assert.Equal("utf-8", found[0].ContentType.CharSet);
			Assert.Equal("application/pdf", found[1].ContentType.MediaType);
			Assert.Equal("a.pdf", found[1].FileName);
			Assert.Equal("<c1@x>", found[1].ContentId.ToString());
			Assert.True(message.HasAttachment);

			// CreateMimeStream wraps the fetched quoted-printable bytes in the part's type and
			// charset, so BodyText decodes them. The final soft break adds nothing.
			messages.SetMessageData(7, "BODY.PLAIN", found[0].CreateMimeStream(Encoding.ASCII.GetBytes("Gr=C3=BC=C3=9Fe=\r\n")), (int) parts);
			Assert.Equal("Grüße", message.BodyText);
			Assert.False(message.HasBodyHtml);

			// A message that is one non-text part is an attachment.
			ImapList lone = (ImapList) ImapList.Parse("(BODY (\"APPLICATION\" \"PDF\" (\"NAME\" \"b.pdf\") NIL NIL \"BASE64\" 400))", new ImapResponse(), Encoding.UTF8).GetItem(0);
			messages.SetMessageData(8, lone.GetString(0), lone.GetItem(1), (int) parts);
			Assert.Equal(ImapMessagePartKind.Attachment, messages.Find(8).GetParts().Single().Kind);
			Assert.True(messages.Find(8).HasAttachment);
		}
	}
}

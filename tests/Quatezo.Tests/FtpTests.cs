/*
 * Exercises the Ftp client one session at a time against the shared server: connecting in each
 * SecurityMode, logging in, listing, single-file transfers with offsets, append, streams, ASCII
 * and compressed modes, cancellation, file and directory management, raw commands and remote
 * checksums. xUnit builds the class anew for every test, so each test gets a fresh local temp
 * folder (deleted in Dispose) and a random remote folder name. Open connects, logs in, creates
 * that folder and changes into it, so later relative paths land there. Tests that skip Open
 * address the folder through the dir prefix themselves. Remote folders are left in place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Quatezo.IO;
using Quatezo.Net;
using Xunit;

namespace Quatezo.Tests
{
	// The Ftp jobs against the fixture's proftpd; each test works in a folder of its own.
	[Collection("ftp")]
	public partial class FtpTests : IDisposable
	{
		readonly FtpServer server;
		/// <summary>
		/// A new local folder for each test instance; Dispose deletes it with everything written
		/// into it.
		/// </summary>
		readonly string local = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ftpl-" + Guid.NewGuid().ToString("N"))).FullName;
		/// <summary>
		/// "t" plus eight hex digits of a GUID, a short name unlikely to clash with other tests'
		/// folders on the shared server.
		/// </summary>
		readonly string dir = "t" + Guid.NewGuid().ToString("N").Substring(0, 8);

		public FtpTests(FtpServer server)
		{
			this.server = server;
		}

		public void Dispose() => Directory.Delete(local, true);

		/// <summary>
		/// Accepts every server certificate, since the local server presents a self-signed one.
		/// </summary>
		static readonly TlsSettings AcceptAny = new TlsSettings { ServerCertificateValidationCallback = (s, c, ch, e) => true };

		/// <summary>
		/// Implicit mode must use ImplicitPort, while None and Explicit share Port, where TLS is
		/// negotiated after connecting. The caller owns and disposes the returned session.
		/// </summary>
		Ftp Open(SecurityMode security = SecurityMode.None)
		{
			var ftp = new Ftp();
			ftp.Connect(server.Host, security == SecurityMode.Implicit ? server.ImplicitPort : server.Port, AcceptAny, security);
			ftp.Authenticate(server.User, server.Password);
			ftp.CreateDirectory(dir);
			ftp.SetCurrentDirectory(dir);
			return ftp;
		}

		string L(string name) => Path.Combine(local, name);

		static byte[] Bytes(int length)
		{
			var data = new byte[length];
			// Seeded with the length, so a given length yields the same bytes on every run.
			new Random(length).NextBytes(data);
			return data;
		}

		// The README's session: connect, log in, list, upload, download, disconnect.
		[Fact]
		public void ReadmeSessionUploadsListsAndDownloads()
		{
			// Nine ASCII bytes, the length the listing below must report.
			File.WriteAllText(L("a.txt"), "hello ftp");
			var ftp = new Ftp();
			ftp.Connect(server.Host, server.Port);
			ftp.Authenticate(server.User, server.Password);
			ftp.CreateDirectory(dir);
			// No folder change was made, so remote paths carry the dir prefix.
			ftp.UploadFile(L("a.txt"), dir + "/a.txt");
			// The folder holds only a.txt, so every listed item must be that file.
			foreach (FtpFileInfo item in ftp.ListDirectory(dir))
				Assert.Equal("a.txt 9", item.Name + " " + item.Length);
			ftp.DownloadFile(dir + "/a.txt", L("b.txt"));
			ftp.Disconnect();
			Assert.Equal("hello ftp", File.ReadAllText(L("b.txt")));
		}

		[Theory]
		[InlineData(SecurityMode.None)]
		[InlineData(SecurityMode.Explicit)]
		[InlineData(SecurityMode.Implicit)]
		public void ConnectsLogsInTransfersAndDisconnects(SecurityMode security)
		{
			using (var ftp = Open(security))
			{
				// IsSecured is true exactly when a TLS mode was requested.
				Assert.Equal(security != SecurityMode.None, ftp.IsSecured);
				Assert.True(ftp.GetConnectionState().Connected);
				Assert.Equal("UNIX Type: L8", ftp.GetSystemName());
				// Open changed into dir, and the session root is the user's home, so the path is
				// "/" + dir.
				Assert.Equal("/" + dir, ftp.GetCurrentDirectory());
				ftp.KeepAlive();
				byte[] data = Bytes(200000);
				ftp.UploadFile(new MemoryStream(data), "d.bin");
				var back = new MemoryStream();
				ftp.DownloadFile("d.bin", back);
				Assert.Equal(data, back.ToArray());
				// ".." from /dir leads back to the session root "/".
				ftp.SetCurrentDirectory("..");
				Assert.Equal("/", ftp.GetCurrentDirectory());
				ftp.Disconnect();
				// After Disconnect, both the connection state and State report disconnected; the
				// using block then disposes a session that is already closed.
				Assert.False(ftp.GetConnectionState().Connected);
				Assert.Equal(RemoteFileSystemState.Disconnected, ftp.State);
			}
		}

		[Fact]
		public void WrongPasswordThrowsTheServersReply()
		{
			using (var ftp = new Ftp())
			{
				ftp.Connect(server.Host, server.Port);
				// 530 is the FTP "not logged in" reply. The failed login must leave the connection
				// open, so the second Authenticate below can still succeed.
				var ex = Assert.Throws<FtpException>(() => ftp.Authenticate(server.User, "wrong"));
				Assert.Equal(FtpExceptionStatus.ProtocolError, ex.Status);
				Assert.Equal(530, ex.Response.Code);
				Assert.False(ftp.IsAuthenticated);
				ftp.Authenticate(server.User, server.Password);
				Assert.True(ftp.IsAuthenticated);
			}
		}

		[Theory]
		[InlineData(SecurityMode.None)]      // MLSD
		[InlineData(SecurityMode.Implicit)]  // that server announces no MLST: LIST
		public void ListsWithAMaskAndByName(SecurityMode security)
		{
			using (var ftp = Open(security))
			{
				ftp.UploadFile(new MemoryStream(Encoding.ASCII.GetBytes("12345")), "one.txt");
				ftp.UploadFile(new MemoryStream(Encoding.ASCII.GetBytes("1")), "two.log");
				ftp.CreateDirectory("sub");
				// Names are sorted before comparing, so the server's listing order does not
				// matter.
				var all = ftp.ListDirectory().Cast<FtpFileInfo>().ToList();
				Assert.Equal(new[] { "one.txt", "sub", "two.log" }, all.Select(f => f.Name).OrderBy(n => n));
				FtpFileInfo one = all.First(f => f.Name == "one.txt");
				Assert.Equal(5, one.Length);
				Assert.True(all.First(f => f.Name == "sub").IsDirectory);
				// A two-minute window around local now catches a time-zone or parse error, which
				// would shift the time by hours.
				Assert.True(Math.Abs((one.LastWriteTime - DateTime.Now).TotalMinutes) < 2, one.LastWriteTime.ToString());
				// A null path lists the current folder, and the mask keeps only names ending in
				// ".txt".
				var masked = ftp.ListDirectory(null, new NameSearchCondition("*.txt"));
				Assert.Equal(new[] { "one.txt" }, masked.Cast<IFileInfo>().Select(f => f.Name));
				Assert.Equal(new[] { "one.txt", "sub", "two.log" }, ftp.ListName().OrderBy(n => n));
				// Raw LIST lines, one per item, so three items give three lines; a regular file's
				// line begins with its "-rw" mode.
				string[] raw = ftp.ListRawName();
				Assert.Equal(3, raw.Length);
				Assert.Contains(raw, line => line.EndsWith(" one.txt") && line.StartsWith("-rw"));
				// Parsing the raw lines again, the only 5-byte item must be one.txt.
				Assert.Equal("one.txt", new FtpFileInfoCollection(raw).Cast<FtpFileInfo>().Single(f => f.Length == 5).Name);
			}
		}

		[Theory]
		[InlineData(FtpMode.Passive, SecurityMode.None)]
		[InlineData(FtpMode.Active, SecurityMode.None)]
		[InlineData(FtpMode.Active, SecurityMode.Explicit)]
		public void TransfersSingleFiles(FtpMode mode, SecurityMode security)
		{
			using (var ftp = Open(security))
			{
				// Set before the first transfer, so every data connection in this test uses this
				// mode.
				ftp.Mode = mode;
				byte[] data = Bytes(100000);
				File.WriteAllBytes(L("up.bin"), data);
				// UploadFile returns the number of bytes sent.
				Assert.Equal(100000, ftp.UploadFile(L("up.bin"), "f.bin"));
				// resume: the rest from an offset (REST)
				var tail = new MemoryStream();
				// Starting at offset 60000 of a 100000-byte file leaves 40000 bytes, which is the
				// returned count.
				Assert.Equal(40000, ftp.DownloadFile("f.bin", tail, 60000));
				Assert.Equal(data.Skip(60000), tail.ToArray());
				File.WriteAllBytes(L("part.bin"), data.Take(30000).ToArray());
				// The local file holds the first 30000 bytes. Downloading from remote offset 30000
				// into local offset 30000 writes the remaining 70000 behind them and rebuilds all
				// 100000.
				ftp.DownloadFile("f.bin", L("part.bin"), 30000, 30000);
				Assert.Equal(data, File.ReadAllBytes(L("part.bin")));
				// append (APPE)
				ftp.AppendFile(new MemoryStream(new byte[] { 1, 2, 3 }), "f.bin");
				Assert.Equal(100003, ftp.GetFileLength("f.bin"));
				// streams
				using (Stream up = ftp.GetUploadStream("s.txt"))
					up.Write(Encoding.ASCII.GetBytes("line1\nline2\n"), 0, 12);
				using (var reader = new StreamReader(ftp.GetDownloadStream("s.txt")))
					Assert.Equal("line1\nline2\n", reader.ReadToEnd());
				// ASCII: line ends become CRLF on the wire
				ftp.TransferType = FileTransferType.ASCII;
				var ascii = new MemoryStream();
				ftp.DownloadFile("s.txt", ascii);
				Assert.Equal("line1\r\nline2\r\n", Encoding.ASCII.GetString(ascii.ToArray()));
				// Back to binary, so the remaining transfers are byte-exact.
				ftp.TransferType = FileTransferType.Binary;
				// a unique name (STOU)
				string unique = ftp.UploadUniqueFile(new MemoryStream(new byte[] { 7 }));
				Assert.True(ftp.FileExists(unique), unique);
				Assert.Equal(1, ftp.GetFileLength(unique));
			}
		}

		// A new session, and one after a listing, asks SIZE in the transfer type (proftpd refuses it in ASCII): cut
		// transfers resume both ways.
		[Fact]
		public void ANewSessionResumesCutTransfers()
		{
			// 50000 random bytes. The remote file gets the first 20000, and the local d.bin the
			// first 10000.
			byte[] data = Bytes(50000);
			File.WriteAllBytes(L("r.bin"), data);
			File.WriteAllBytes(L("d.bin"), data.Take(10000).ToArray());
			// A separate session uploads the partial file and closes, so the checks below start
			// from a fresh session.
			using (var first = Open())
				first.UploadFile(new MemoryStream(data, 0, 20000), "r.bin");
			using (var ftp = new Ftp())
			{
				ftp.Connect(server.Host, server.Port);
				ftp.Authenticate(server.User, server.Password);
				// This session never changes folder, so every path carries the dir prefix.
				Assert.Equal(20000, ftp.GetFileLength(dir + "/r.bin"));
				// Disconnecting and connecting the same object again shows that a reused session
				// resumes too.
				ftp.Disconnect();
				ftp.Connect(server.Host, server.Port);
				ftp.Authenticate(server.User, server.Password);
				// The remote already has 20000 bytes, so resuming sends the 30000 after them.
				Assert.Equal(30000, ftp.ResumeUploadFile(L("r.bin"), dir + "/r.bin"));
				// A listing in between; the download resume after it must still ask for the size
				// in a type the server accepts.
				ftp.ListDirectory(dir);
				// The local file has 10000 bytes and the remote now has 50000, so 40000 are
				// fetched and the file matches the source.
				Assert.Equal(40000, ftp.ResumeDownloadFile(dir + "/r.bin", L("d.bin")));
				Assert.Equal(data, File.ReadAllBytes(L("d.bin")));
			}
		}

		// MODE Z both ways (under 128 KiB: proftpd's mod_deflate fails uploads that inflate past that).
		[Fact]
		public void CompressedTransfersRoundTrip()
		{
			using (var ftp = Open())
			{
				ftp.TransferMode = FtpTransferMode.ZlibCompressed;
				// 18 bytes times 5000 lines give 90000 bytes of highly compressible text.
				byte[] data = Encoding.ASCII.GetBytes(string.Concat(Enumerable.Repeat("compressible line\n", 5000)));
				// The returned count is the uncompressed length, not the bytes on the wire.
				Assert.Equal(data.Length, ftp.UploadFile(new MemoryStream(data), "z.txt"));
				var back = new MemoryStream();
				ftp.DownloadFile("z.txt", back);
				Assert.Equal(data, back.ToArray());
				// Back to stream mode; the stored file holds the uncompressed 90000 bytes.
				ftp.TransferMode = FtpTransferMode.Stream;
				Assert.Equal(data.Length, ftp.GetFileLength("z.txt"));
			}
		}

		[Fact]
		public void CancelDuringALargeDownloadLeavesTheConnectionUsable()
		{
			using (var ftp = Open())
			{
				// 30 MiB of zeros, so cancelling after 1 MiB leaves most of the file unread.
				ftp.UploadFile(new MemoryStream(new byte[30 * 1024 * 1024]), "big.bin");
				// Cancel is called from inside Write, so it runs on the thread doing the transfer.
				var sink = new CancellingStream(ftp, 1024 * 1024);
				var ex = Assert.Throws<FileOperationException>(() => ftp.DownloadFile("big.bin", sink));
				Assert.Equal(FileOperationExceptionStatus.OperationCancelled, ex.Status);
				// Fewer bytes than the file shows the transfer stopped early.
				Assert.True(sink.Length < 30 * 1024 * 1024);
				// A correct reply here and the small round trip below show the control connection
				// is still in step after the abort.
				Assert.Equal("/" + dir, ftp.GetCurrentDirectory());
				var small = new MemoryStream();
				ftp.UploadFile(new MemoryStream(new byte[] { 1, 2 }), "small.bin");
				ftp.DownloadFile("small.bin", small);
				Assert.Equal(new byte[] { 1, 2 }, small.ToArray());
			}
		}

		// Cancels the transfer once it has been given the number of bytes.
		class CancellingStream : MemoryStream
		{
			readonly Ftp ftp;
			readonly int after;

			public CancellingStream(Ftp ftp, int after)
			{
				this.ftp = ftp;
				this.after = after;
			}

			public override void Write(byte[] buffer, int offset, int count)
			{
				// The bytes are stored first, so Length counts everything delivered so far; once
				// the limit is reached, every later Write calls Cancel again.
				base.Write(buffer, offset, count);
				if (Length >= after)
					ftp.Cancel();
			}
		}

		[Fact]
		public void ManagesFilesAndDirectories()
		{
			using (var ftp = Open())
			{
				ftp.CreateDirectory("d1");
				Assert.True(ftp.DirectoryExists("d1"));
				Assert.False(ftp.FileExists("d1"));
				ftp.UploadFile(new MemoryStream(new byte[10]), "d1/x.bin");
				Assert.True(ftp.FileExists("d1/x.bin"));
				Assert.False(ftp.DirectoryExists("d1/x.bin"));
				// The target is relative to the current folder, so the file moves out of d1 into
				// dir.
				ftp.Rename("d1/x.bin", "y.bin");
				Assert.False(ftp.FileExists("d1/x.bin"));
				Assert.Equal(10, ftp.GetFileLength("y.bin"));
				// A local-kind time with whole seconds; reading it back must give exactly the same
				// value.
				var time = new DateTime(2021, 3, 4, 5, 6, 7, DateTimeKind.Local);
				ftp.SetLastWriteTime("y.bin", time);
				Assert.Equal(time, ftp.GetLastWriteTime("y.bin"));
				// Owner read and write plus group read make mode 640, which LIST shows as
				// "rw-r-----".
				ftp.SetFilePermissions("y.bin", (int)(FtpFilePermissions.OwnerRead | FtpFilePermissions.OwnerWrite | FtpFilePermissions.GroupRead));
				Assert.Equal("rw-r-----", FtpFileInfo.GetPermissionsString(Listed(ftp, "y.bin").Permissions));
				// Site returns the server's reply as text, and a "200" prefix means it succeeded;
				// 644 shows as "rw-r--r--".
				Assert.StartsWith("200", ftp.Site("CHMOD 644 y.bin"));
				Assert.Equal("rw-r--r--", Listed(ftp, "y.bin").PermissionsString);
				Assert.Equal(10, ((FtpFileInfo)ftp.GetFileInfo("y.bin")).Length);
				ftp.DeleteFile("y.bin");
				Assert.False(ftp.FileExists("y.bin"));
				// d1 is empty again after the rename, so it can be removed.
				ftp.DeleteDirectory("d1");
				Assert.False(ftp.DirectoryExists("d1"));
				// Deleting a missing file throws an FtpException carrying the server's 550 reply.
				Assert.Equal(550, Assert.Throws<FtpException>(() => ftp.DeleteFile("missing")).Response.Code);
			}
		}

		// The item of a LIST line (MLSD facts carry no permissions the parser reads).
		static FtpFileInfo Listed(Ftp ftp, string name) => new FtpFileInfoCollection(ftp.ListRawName()).Cast<FtpFileInfo>().Single(f => f.Name == name);

		[Fact]
		public void SendsRawCommandsAndReportsEachLine()
		{
			// The library's trace output during login is captured here to check that the password
			// is masked there too.
			var trace = new StringWriter();
			var listener = new System.Diagnostics.TextWriterTraceListener(trace);
			System.Diagnostics.Trace.Listeners.Add(listener);
			using (var ftp = new Ftp())
			{
				var lines = new List<string>();
				ftp.CommandResponse += (s, e) => lines.Add(e.Command != null ? "> " + e.Command : "< " + e.Response);
				ftp.Connect(server.Host, server.Port);
				ftp.Authenticate(server.User, server.Password);
				// The listener is removed before asserting, since Trace.Listeners is process-wide
				// and would otherwise collect later output.
				System.Diagnostics.Trace.Listeners.Remove(listener);
				// The PASS argument is masked in CommandResponse events.
				Assert.Contains("> PASS ******", lines);
				Assert.Contains("Command: ", trace.ToString());
				// Neither the events nor the trace carry the real password.
				Assert.DoesNotContain(server.Password, string.Join("\n", lines) + trace);
				lines.Clear();
				ftp.SendCommand("HELP");
				FtpResponse help = ftp.ReadResponse();
				Assert.Equal(214, help.Code);
				Assert.True(help.RawResponse.Split('\n').Length > 3);
				ftp.SendCommand("NOSUCH");
				Assert.Equal(500, ftp.ReadResponse().Code);
				Assert.Equal("> HELP", lines[0]);
				// Each reply line raises its own event: the first has the "214-" continuation
				// marker and the last the "214 " final one.
				Assert.StartsWith("< 214-", lines[1]);
				Assert.StartsWith("< 214 ", lines.Last(l => l.StartsWith("< 214")));
				Assert.Contains("> NOSUCH", lines);
				// Flush gives null until a sent command's reply is there, then the reply, and the session goes on.
				ftp.SendCommand("NOOP");
				FtpResponse flushed = null;
				// Flush(1) polls for a waiting reply; up to 100 tries 50 ms apart allow about five
				// seconds.
				for (int i = 0; i < 100 && flushed == null; i++, Thread.Sleep(50))
					flushed = ftp.Flush(1);
				Assert.Equal(200, flushed.Code);
				// Once the flushed reply is consumed, the next command's reply is in step. The
				// session never changed folder, so the path is "/".
				Assert.Equal("/", ftp.GetCurrentDirectory());
			}
		}

		[Fact]
		public void RemoteChecksumsMatchTheLocalOnes()
		{
			using (var ftp = Open())
			{
				File.WriteAllBytes(L("c.bin"), Bytes(70000));
				ftp.UploadFile(L("c.bin"), "c.bin");
				// The server reports the algorithms its checksum module offers, in this order.
				FtpChecksumType[] types = ftp.GetSupportedChecksumTypes();
				Assert.Equal(new[] { FtpChecksumType.Crc, FtpChecksumType.MD5, FtpChecksumType.SHA1 }, types);
				foreach (FtpChecksumType type in types)
				{
					Assert.Equal(Ftp.CalculateLocalChecksum(type, L("c.bin")), ftp.GetRemoteChecksum(type, "c.bin"));
					// The same range on both sides: 5000 bytes from offset 100.
					Assert.Equal(Ftp.CalculateLocalChecksum(type, L("c.bin"), 100, 5000), ftp.GetRemoteChecksum(type, "c.bin", 100, 5000));
				}
			}
		}
	}
}

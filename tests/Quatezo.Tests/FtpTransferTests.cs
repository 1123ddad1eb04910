using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Quatezo.IO;
using Quatezo.Net;
using Xunit;
using FtpWebRequest = Quatezo.Net.FtpWebRequest;

namespace Quatezo.Tests
{
	// Ftp as a FileSystem beside the local disk: tree transfers, synchronizing, the async API.
	public partial class FtpTests
	{
		string Write(string path, string text)
		{
			// Missing parent folders are created first, so nested names like "src/sub/deep/d.txt"
			// work; the full local path is returned.
			path = L(path);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, text);
			return path;
		}

		void MakeTree()
		{
			Write("src/a.txt", "alpha");
			// 300000 bytes, the largest file and the only one the *.txt mask leaves out.
			Write("src/b.log", new string('b', 300000));
			Write("src/sub/c.txt", "gamma");
			Write("src/sub/deep/d.txt", "delta");
		}

		// The remote tree under a path: directories and files with their lengths.
		static string[] RemoteTree(Ftp ftp, string path, string prefix = "")
		{
			var items = new List<string>();
			foreach (IFileInfo item in ftp.ListDirectory(path))
			{
				// Directories get no length and files get " " plus their length, for example
				// "/sub/c.txt 5".
				items.Add(prefix + "/" + item.Name + (item.IsDirectory ? "" : " " + item.Length));
				if (item.IsDirectory)
					items.AddRange(RemoteTree(ftp, path.Length == 0 ? item.Name : path + "/" + item.Name, prefix + "/" + item.Name));
			}
			// Sorting removes any dependence on listing order and puts nested entries right after
			// their folder.
			return items.OrderBy(i => i).ToArray();
		}

		[Fact]
		public void TransfersTreesBothWaysWithMasksRecursionAndProgress()
		{
			MakeTree();
			using (var ftp = Open())
			{
				var states = new List<TransferState>();
				// The lock keeps the list consistent if the handler is raised from several
				// threads.
				ftp.Progress += (s, e) => { lock (states) states.Add(e.State); };
				// The *.txt mask with all subdirectories and overwrite, so b.log stays behind
				// while the txt files in every level go up.
				ftp.UploadFiles(L("src"), "up", new TransferOptions(true, RecursionMode.ScanAllSubDirectories, false, "*.txt", FileExistsResolveAction.OverwriteAll, SymlinksResolveAction.Skip, false));
				Assert.Equal(new[] { "/a.txt 5", "/sub", "/sub/c.txt 5", "/sub/deep", "/sub/deep/d.txt 5" }, RemoteTree(ftp, "up"));
				Assert.Contains(TransferState.Uploading, states);
				Assert.Contains(TransferState.FileUploaded, states);

				// UploadDirectory puts the folder itself, named src, under the current folder, so
				// src/b.log appears below the root.
				ftp.UploadDirectory(L("src"));
				Assert.Contains("/src/b.log 300000", RemoteTree(ftp, ""));
				// Without a trailing slash the folder itself is downloaded, creating back/src.
				ftp.DownloadDirectory("src", L("back"));
				Assert.Equal(FileSystemFolder.Tree(L("src")), FileSystemFolder.Tree(L("back/src")));
				Assert.Equal(new string('b', 300000), File.ReadAllText(L("back/src/b.log")));
				// With a trailing slash only the folder's contents are downloaded, straight into
				// "contents".
				ftp.DownloadDirectory("src/", L("contents"));
				Assert.Equal(FileSystemFolder.Tree(L("src")), FileSystemFolder.Tree(L("contents")));
				Assert.Contains(TransferState.FileDownloaded, states);

				// not recursive: only the top folder's files
				ftp.DownloadFiles("src", L("flat"), false, FileExistsResolveAction.OverwriteAll, SymlinksResolveAction.Skip);
				Assert.Equal(new[] { "/a.txt", "/b.log" }, FileSystemFolder.Tree(L("flat")));

				// two threads: the second works on a session of its own
				FileSystem.TransferFiles(ftp, "src", (IFileInfo[])null, DiskFileSystem.Default, L("threads"), new TransferOptions(), 2, true);
				Assert.Equal(FileSystemFolder.Tree(L("src")), FileSystemFolder.Tree(L("threads")));
				Assert.True(ftp.IsConnected);

				// The contents of up move into moved, leaving up empty but still present.
				ftp.MoveFiles("up", "moved", new TransferOptions());
				Assert.Empty(ftp.ListDirectory("up"));
				Assert.Equal(new[] { "/a.txt 5", "/sub", "/sub/c.txt 5", "/sub/deep", "/sub/deep/d.txt 5" }, RemoteTree(ftp, "moved"));
			}
		}

		// The item at a path, or null: MLST, or the parent's listing where the server offers no MLST.
		[Theory]
		[InlineData(SecurityMode.None)]
		[InlineData(SecurityMode.Implicit)]
		public void GetFileInfoFindsFilesAndDirectoriesOrGivesNull(SecurityMode security)
		{
			using (var ftp = Open(security))
			{
				ftp.CreateDirectory("sub");
				ftp.UploadFile(new MemoryStream(new byte[3]), "sub/f.bin");
				Assert.True(ftp.GetFileInfo("sub").IsDirectory);
				Assert.Equal(3, ftp.GetFileInfo("sub/f.bin").Length);
				Assert.Null(ftp.GetFileInfo("sub/missing"));
				// A missing name among the items to download throws FileOrDirectoryNotFound rather
				// than being skipped.
				var ex = Assert.Throws<FileOperationException>(() => ftp.DownloadFiles("sub", new[] { "missing" }, L("x"), new TransferOptions()));
				Assert.Equal(FileOperationExceptionStatus.FileOrDirectoryNotFound, ex.Status);
			}
		}

		// A file at the destination: the TransferOptions action decides (Confirm asks TransferConfirm, which takes the
		// resume it is offered); resuming goes on from the destination's length (REST).
		[Theory]
		[InlineData(FileExistsResolveAction.OverwriteAll, false, "alpha-more")]
		[InlineData(FileExistsResolveAction.SkipAll, false, "ALPHA")]
		[InlineData(FileExistsResolveAction.ResumeFileTransfer, false, "ALPHA-more")]
		[InlineData(FileExistsResolveAction.ResumeFileTransfer, true, "ALPHA-more")]
		[InlineData(FileExistsResolveAction.Confirm, false, "ALPHA-more")]
		public void ExistingFilesAreResolvedByTheTransferOptions(FileExistsResolveAction action, bool download, string expected)
		{
			using (var ftp = Open())
			{
				// Raised only for the Confirm action: it takes the resume when offered and cancels
				// otherwise.
				ftp.TransferConfirm += (s, e) => e.NextAction = e.CanPerform(TransferConfirmNextActions.ResumeFileTransfer) ? TransferConfirmNextActions.ResumeFileTransfer : TransferConfirmNextActions.Cancel;
				// A null condition selects every file.
				var options = new TransferOptions((SearchCondition)null, action, false);
				// Source and destination swap between the two directions, and the destination
				// always starts as "ALPHA". Resuming goes on from its 5 bytes, giving "ALPHA" +
				// "-more"; overwrite gives the source's "alpha-more", and skip keeps "ALPHA".
				Write("in/a.txt", download ? "ALPHA" : "alpha-more");
				ftp.CreateDirectory("in");
				ftp.UploadFile(new MemoryStream(Encoding.ASCII.GetBytes(download ? "alpha-more" : "ALPHA")), "in/a.txt");
				if (download)
				{
					ftp.DownloadFiles("in", L("in"), options);
					Assert.Equal(expected, File.ReadAllText(L("in/a.txt")));
				}
				else
				{
					ftp.UploadFiles(L("in"), "in", options);
					var back = new MemoryStream();
					ftp.DownloadFile("in/a.txt", back);
					Assert.Equal(expected, Encoding.ASCII.GetString(back.ToArray()));
				}
			}
		}

		// Synchronizing makes the other folder match: created, updated (the content comparer reads both files,
		// the remote one over a data connection) and deleted; the local or the remote folder as master.
		[Fact]
		public void SynchronizesALocalAndARemoteFolderBothWays()
		{
			Write("sync/a.txt", "alpha");
			Write("sync/sub/b.txt", "beta");
			using (var ftp = Open())
			{
				var disk = new DiskFileSystem();
				// The content comparer sees a same-length change such as "alpha" to "ALPHA" as an
				// update.
				var options = new SyncOptions { Comparer = FileSystem.FileContentComparer };
				ftp.CreateDirectory("mirror");
				FileSystem.Synchronize(disk, ftp, L("sync"), "mirror", true, options);
				Assert.Equal(new[] { "/a.txt 5", "/sub", "/sub/b.txt 4" }, RemoteTree(ftp, "mirror"));

				File.WriteAllText(L("sync/a.txt"), "ALPHA");
				File.Delete(L("sync/sub/b.txt"));
				var changes = new List<string>();
				// A delete has no new file, so the old file's name is taken instead.
				ftp.SyncAppliedChange += (s, e) => changes.Add(e.ChangeType + " " + (e.NewFile ?? e.OldFile).Name);
				FileSystem.Synchronize(disk, ftp, L("sync"), "mirror", true, options);
				// Sorted, because the order in which the changes are applied is not checked.
				Assert.Equal(new[] { "Delete b.txt", "Update a.txt" }, changes.OrderBy(c => c));
				var a = new MemoryStream();
				ftp.DownloadFile("mirror/a.txt", a);
				Assert.Equal("ALPHA", Encoding.ASCII.GetString(a.ToArray()));

				ftp.UploadFile(new MemoryStream(Encoding.ASCII.GetBytes("remote")), "mirror/sub/r.txt");
				// Now the remote folder is the master: r.txt is created locally, and a.txt,
				// already equal, is left as it is.
				ftp.Synchronize(disk, "mirror", L("sync"), true, options);
				Assert.Equal("remote", File.ReadAllText(L("sync/sub/r.txt")));
				Assert.Equal("ALPHA", File.ReadAllText(L("sync/a.txt")));
			}
		}

		// Begins a call whose Completed event ends it, as a caller would, and gives what End returned.
		static T Complete<T>(Action<EventHandler<AsyncMethodCompletedEventArgs>> completed, Func<IAsyncResult> begin, Func<IAsyncResult, T> end)
		{
			T result = default(T);
			Exception error = null;
			var done = new ManualResetEvent(false);
			// The handler is registered before Begin, so a call that finishes quickly cannot
			// complete unseen.
			completed((s, e) =>
			{
				// End runs inside the event; any exception is carried over and rethrown on the
				// test thread.
				try { result = end(e.AsyncResult); }
				catch (Exception ex) { error = ex; }
				done.Set();
			});
			begin();
			// Waits up to 60 seconds for the Completed event.
			Assert.True(done.WaitOne(60000), "no Completed event");
			if (error != null)
				throw error;
			return result;
		}

		static void Complete(Action<EventHandler<AsyncMethodCompletedEventArgs>> completed, Func<IAsyncResult> begin, Action<IAsyncResult> end)
		{
			// The void form wraps End in a function that returns an unused 0.
			Complete(completed, begin, r => { end(r); return 0; });
		}

		[Fact]
		public void BeginEndPairsEndInTheirCompletedEvents()
		{
			Write("tree/a.txt", "alpha");
			Write("tree/sub/b.txt", "beta");
			File.WriteAllBytes(L("one.bin"), Bytes(70000));
			using (var ftp = new Ftp())
			{
				Complete(h => ftp.ConnectCompleted += h, () => ftp.BeginConnect(server.Host, server.Port), ftp.EndConnect);
				Complete(h => ftp.AuthenticateCompleted += h, () => ftp.BeginAuthenticate(server.User, server.Password), ftp.EndAuthenticate);
				ftp.CreateDirectory(dir);
				ftp.SetCurrentDirectory(dir);
				Complete(h => ftp.KeepAliveCompleted += h, () => ftp.BeginKeepAlive(), ftp.EndKeepAlive);
				Assert.Equal(70000, Complete(h => ftp.UploadFileCompleted += h, () => ftp.BeginUploadFile(L("one.bin"), "one.bin"), ftp.EndUploadFile));
				// AppendFile returns the 3 bytes appended, so the download below sees 70003.
				Assert.Equal(3, Complete(h => ftp.AppendFileCompleted += h, () => ftp.BeginAppendFile(new MemoryStream(new byte[3]), "one.bin"), ftp.EndAppendFile));
				var back = new MemoryStream();
				Assert.Equal(70003, Complete(h => ftp.DownloadFileCompleted += h, () => ftp.BeginDownloadFile("one.bin", back), ftp.EndDownloadFile));
				// Permissions given as the octal string "640" list as "rw-r-----".
				Complete(h => ftp.SetFilePermissionsCompleted += h, () => ftp.BeginSetFilePermissions("one.bin", "640"), ftp.EndSetFilePermissions);
				Assert.Equal("rw-r-----", Listed(ftp, "one.bin").PermissionsString);

				Complete(h => ftp.UploadFilesCompleted += h, () => ftp.BeginUploadFiles(L("tree"), "tree", new TransferOptions()), ftp.EndUploadFiles);
				// Only *.txt items at every depth; tree/sub holds just b.txt, so Single finds it.
				Complete(h => ftp.SetMultipleFilesPermissionsCompleted += h, () => ftp.BeginSetMultipleFilesPermissions("tree", "600", RecursionMode.ScanAllSubDirectories, new NameSearchCondition("*.txt")), ftp.EndSetMultipleFilesPermissions);
				Assert.Equal("rw-------", new FtpFileInfoCollection(ftp.ListRawName("tree/sub")).Cast<FtpFileInfo>().Single().PermissionsString);
				// The contents move into moved, while the emptied tree folder stays, as the later
				// name listing expects.
				Complete(h => ftp.MoveFilesCompleted += h, () => ftp.BeginMoveFiles("tree", "moved"), ftp.EndMoveFiles);
				Complete(h => ftp.DownloadFilesCompleted += h, () => ftp.BeginDownloadFiles("moved", L("down"), new TransferOptions()), ftp.EndDownloadFiles);
				Assert.Equal(FileSystemFolder.Tree(L("tree")), FileSystemFolder.Tree(L("down")));

				// The server's clock is expected to be within a minute of the local one.
				TimeSpan difference = Complete(h => ftp.GetServerTimeDifferenceCompleted += h, () => ftp.BeginGetServerTimeDifference(), ftp.EndGetServerTimeDifference);
				Assert.True(Math.Abs(difference.TotalSeconds) < 60, difference.ToString());
				Assert.Equal(new[] { "moved", "one.bin", "tree" }, ftp.ListName().OrderBy(n => n));
				Complete(h => ftp.DisconnectCompleted += h, () => ftp.BeginDisconnect(), ftp.EndDisconnect);
				Assert.False(ftp.IsConnected);
			}
		}

		[Fact]
		public void CancelStopsARunningTreeTransfer()
		{
			// Five files of 1 MiB each.
			for (int i = 0; i < 5; i++)
				Write("big/f" + i + ".bin", new string('x', 1 << 20));
			using (var ftp = Open())
			{
				var started = new ManualResetEvent(false);
				ftp.Progress += (s, e) => { if (e.State == TransferState.Uploading) started.Set(); };
				// The speed cap stretches the upload over several seconds, so it is still running
				// when Cancel arrives.
				ftp.MaxUploadSpeed = 1 << 20;
				// No callback is given, so End is called directly below and rethrows the
				// cancellation.
				IAsyncResult upload = ftp.BeginUploadFiles(L("big"), "big", new TransferOptions(), null, null);
				// Waits for the first Uploading progress, so Cancel hits a transfer that is really
				// under way.
				Assert.True(started.WaitOne(30000));
				ftp.Cancel();
				var ex = Assert.Throws<FileOperationException>(() => ftp.EndUploadFiles(upload));
				Assert.Equal(FileOperationExceptionStatus.OperationCancelled, ex.Status);
				// Fewer than five remote files shows the tree transfer stopped early.
				Assert.True(ftp.ListName("big").Length < 5);
				// The working folder is still "/" + dir, so the session stays usable after the
				// cancel.
				Assert.Equal("/" + dir, ftp.GetCurrentDirectory());
			}
		}

		// ftp:// requests: upload (PUT/STOR) by the request stream, download (GET) by the response, each also by
		// Begin/End, over explicit TLS when Security is set; a missing file gives a WebException.
		[Theory]
		[InlineData(SecurityMode.None)]
		[InlineData(SecurityMode.Explicit)]
		public void FtpWebRequestUploadsAndDownloads(SecurityMode security)
		{
			string root = "ftp://" + server.Host + ":" + server.Port + "/";
			// Registering the prefix makes WebRequest.Create return this library's FtpWebRequest
			// for URLs under root.
			WebRequest.RegisterPrefix(root, FtpWebRequest.Creator);
			// Open creates the test's remote folder; the session is disposed right away.
			Open().Dispose();
			Func<string, string, FtpWebRequest> create = (name, method) =>
			{
				// The URL path is dir/name under the login folder.
				var request = (FtpWebRequest)WebRequest.Create(root + dir + "/" + name);
				request.Method = method;
				request.Credentials = new NetworkCredential(server.User, server.Password);
				request.Security = security;
				request.TlsSettings = AcceptAny;
				return request;
			};
			using (Stream up = create("w.txt", "PUT").GetRequestStream())
				up.Write(Encoding.ASCII.GetBytes("web"), 0, 3);
			using (WebResponse response = create("w.txt", "GET").GetResponse())
			using (var reader = new StreamReader(response.GetResponseStream()))
				Assert.Equal("web", reader.ReadToEnd());

			FtpWebRequest request = create("a.txt", "STOR");
			// Begin and End called back to back, which waits for the request stream.
			using (Stream up = request.EndGetRequestStream(request.BeginGetRequestStream(null, null)))
				up.Write(Encoding.ASCII.GetBytes("async"), 0, 5);
			request = create("a.txt", "GET");
			using (WebResponse response = request.EndGetResponse(request.BeginGetResponse(null, null)))
			using (var reader = new StreamReader(response.GetResponseStream()))
				Assert.Equal("async", reader.ReadToEnd());

			// Requesting a missing file fails with a ProtocolError WebException.
			var ex = Assert.Throws<WebException>(() => create("missing.txt", "GET").GetResponse());
			Assert.Equal(WebExceptionStatus.ProtocolError, ex.Status);
		}

		// Through each kind of proxy: the control connection goes to the proxy, and so do the (passive) data connections.
		// Given the server's name, SOCKS4 resolves it and SOCKS5 leaves it to the proxy (dante resolves no SOCKS4A
		// names, so SOCKS4A gets the address).
		[Theory]
		[InlineData(FtpProxyType.Socks4, "tcp/connect")]
		[InlineData(FtpProxyType.Socks4A, "tcp/connect")]
		[InlineData(FtpProxyType.Socks5, "tcp/connect")]
		[InlineData(FtpProxyType.HttpConnect, "Request .*: CONNECT")]
		[InlineData(FtpProxyType.User, "passive frontend data connection opened - remote")]
		public void ConnectsAndTransfersThroughAProxy(FtpProxyType type, string connectionLogged)
		{
			using (var proxy = new ProxyServer(type))
			using (var ftp = new Ftp())
			{
				// Only the HTTP CONNECT proxy is given credentials.
				ftp.Proxy = proxy.Settings(type, type == FtpProxyType.HttpConnect ? new NetworkCredential(ProxyServer.User, ProxyServer.Password) : null);
				ftp.Connect(type == FtpProxyType.Socks4 || type == FtpProxyType.Socks5 ? Dns.GetHostEntry(server.Host).HostName : server.Host, server.Port);
				// The control socket's remote end is the proxy's port, not the server's.
				Assert.Equal(proxy.Port, ((IPEndPoint)ftp.controlClient.RemoteEndPoint).Port);
				ftp.Authenticate(server.User, server.Password);
				ftp.CreateDirectory(dir);
				byte[] data = Bytes(100000);
				ftp.UploadFile(new MemoryStream(data), dir + "/p.bin");
				var back = new MemoryStream();
				ftp.DownloadFile(dir + "/p.bin", back);
				Assert.Equal(data, back.ToArray());
				Assert.Equal(new[] { "p.bin" }, ftp.ListDirectory(dir).Cast<IFileInfo>().Select(f => f.Name));
				ftp.Disconnect();
				// Upload, download and listing each open a data connection, so each proxy type
				// must log at least three matching lines.
				Assert.True(proxy.Count(connectionLogged) >= 3, type + ": " + proxy.Count(connectionLogged));
			}
		}

		// A proxy's refusal ends Connect with a ProxySocketException telling why: HTTP status, SOCKS5 or SOCKS4 code.
		[Theory]
		[InlineData(FtpProxyType.HttpConnect, "407 Proxy Authentication Required")]
		[InlineData(FtpProxyType.Socks5, "(code 5)")]
		[InlineData(FtpProxyType.Socks4, "(code 91)")]
		public void AProxyRefusalIsAProxySocketException(FtpProxyType type, string reason)
		{
			using (var proxy = new ProxyServer(type))
			using (var ftp = new Ftp())
			{
				ftp.Proxy = proxy.Settings(type);
				// no credentials for tinyproxy; a port where nothing listens for dante
				var ex = Assert.Throws<ProxySocketException>(() => ftp.Connect(server.Host, type == FtpProxyType.HttpConnect ? server.Port : FtpServer.FreePort()));
				Assert.Contains(reason, ex.Message);
				// A refused connect leaves the session not connected.
				Assert.False(ftp.IsConnected);
			}
		}

		// SetMultipleFilesPermissions changes the items the condition matches and enters the subdirectories the
		// RecursionMode names (x.txt is a directory the mask matches).
		[Theory]
		[InlineData(RecursionMode.None, "a.txt x.txt")]
		[InlineData(RecursionMode.ScanAllSubDirectories, "a.txt sub/b.txt x.txt x.txt/c.txt")]
		[InlineData(RecursionMode.ScanSubDirectoriesMatchingSearchCondition, "a.txt x.txt x.txt/c.txt")]
		public void SetMultipleFilesPermissionsFollowsTheRecursionMode(RecursionMode recursion, string changed)
		{
			using (var ftp = Open())
			{
				// x.txt is a folder whose name the *.txt mask matches.
				foreach (string folder in new[] { "sub", "x.txt" })
					ftp.CreateDirectory(folder);
				foreach (string file in new[] { "a.txt", "sub/b.txt", "x.txt/c.txt" })
					ftp.UploadFile(new MemoryStream(new byte[1]), file);
				// Mode 750 shows as "rwxr-x---", which marks the changed items in the listings
				// below.
				ftp.SetMultipleFilesPermissions("", (int)(FtpFilePermissions.OwnerRead | FtpFilePermissions.OwnerWrite | FtpFilePermissions.OwnerExecute | FtpFilePermissions.GroupRead | FtpFilePermissions.GroupExecute), recursion, new NameSearchCondition("*.txt"));
				var found = new List<string>();
				// "" lists the current folder, and the other folders are listed with the slash
				// trimmed; the prefix rebuilds paths like "x.txt/c.txt".
				foreach (string folder in new[] { "", "sub/", "x.txt/" })
					foreach (FtpFileInfo item in new FtpFileInfoCollection(ftp.ListRawName(folder.TrimEnd('/'))))
						if (item.PermissionsString == "rwxr-x---")
							found.Add(folder + item.Name);
				Assert.Equal(changed, string.Join(" ", found.OrderBy(f => f)));
			}
		}
	}
}

/*
 * Maps the generic file-system surface onto FTP commands: path helpers that use '/' as the only
 * separator, listings, file info, renames, permission changes, resumes and existence or size
 * checks. Most public members validate the path, then either take the session lock themselves
 * (AcquireLock, then EnsureConnected, with ReleaseLock in finally) or pass on to shared helpers
 * such as SendSimpleCommand, ListDirectory, GetFileLength, DownloadFile and UploadFile. The
 * private Query and helper methods only write a command and read its reply, so they expect the
 * caller to hold the lock already. Where MLST is both announced by the server and enabled, it is
 * used in place of listing the parent directory, sending MDTM or switching directories. The Begin
 * overloads queue a method descriptor and its arguments, and the matching End call resolves it
 * through EndInvoke.
 */
using System;
using System.IO;
using Quatezo.IO;

namespace Quatezo.Net
{
	/// <summary>
	/// The <see cref="FileSystem"/> and <see cref="IRemoteFileSystem"/> members over the FTP commands.
	/// </summary>
	public partial class Ftp
	{
		/// <summary>
		/// Only backs the ChangeDirectoryBeforeListing property; nothing in this part reads it.
		/// </summary>
		bool changeDirectoryBeforeListing;
		/// <summary>
		/// Only backs the ChangeDirectoryBeforeFileOperation property; nothing in this part reads
		/// it.
		/// </summary>
		bool changeDirectoryBeforeFileOperation;

		public override bool ChangeDirectoryBeforeListing { get { return changeDirectoryBeforeListing; } set { changeDirectoryBeforeListing = value; } }

		public override bool ChangeDirectoryBeforeFileOperation { get { return changeDirectoryBeforeFileOperation; } set { changeDirectoryBeforeFileOperation = value; } }

		/// <summary>
		/// A new array is built on each call, so a caller that changes its contents does not affect
		/// later callers.
		/// </summary>
		public override char[] DirectorySeparators { get { return new[] { '/' }; } }

		public override char[] InvalidPathChars { get { return FileSystemPath.s_wildcardRemotePathInvalidChars; } }

		public override string NormalizePath(string path) { return FileSystemPath.NormalizePath(path, '/'); }

		public override string CombinePath(string path1, string path2) { return FileSystemPath.Combine(path1, path2, '/'); }

		public override string GetDirectoryName(string path) { return FileSystemPath.GetRemoteDirectoryName(path); }

		public override string GetFileName(string path) { return FileSystemPath.GetRemoteFileName(path); }

		public override bool IsPathRooted(string path) { return FileSystemPath.IsPathRooted(path); }

		internal override void ValidatePath(string path, string paramName) { FileSystemPath.ValidateRemotePath(path, paramName); }

		internal override void ValidatePathCanBeEmpty(string path, string paramName) { FileSystemPath.ValidateRemotePathCanBeEmpty(path, paramName); }

		internal override CanGetStreamResult CanGetWriteStream { get { return CanGetStreamResult.Yes; } }

		internal override CanGetStreamResult CanGetReadStream { get { return CanGetStreamResult.Yes; } }

		/// <summary>
		/// The offset is measured from the start of the remote file, so GetDownloadStream's End
		/// branch and its extra SIZE request are never taken here.
		/// </summary>
		internal override Stream GetReadStream(string path, long offset) { return GetDownloadStream(path, SeekOrigin.Begin, offset); }

		/// <summary>
		/// The offset is where STOR begins writing remotely, sent as REST by the upload stream; the
		/// session stays locked until the returned stream is closed.
		/// </summary>
		internal override Stream GetWriteStream(string path, long offset) { return GetUploadStream(path, offset); }

		public override IFileInfo CreateFileInfo(string path, FileAttributes attrs, long size, DateTime lastWriteTime)
		{
			// Only the Directory attribute is tested: any other attribute combination, including
			// none, gives a plain file entry, and the name is cut from the path with the remote
			// rules.
			return new FtpFileInfo(this, path, GetFileName(path), size, (attrs & FileAttributes.Directory) != 0 ? FtpFileType.Directory : FtpFileType.File, lastWriteTime);
		}

		/// <summary>
		/// A null path lists the current working directory; the overloads only fill in the missing
		/// arguments with null or false.
		/// </summary>
		public override IFileInfoCollection ListDirectory() { return ListDirectory(null, null, false); }

		public override IFileInfoCollection ListDirectory(SearchCondition searchCondition) { return ListDirectory(null, searchCondition, false); }

		public override IFileInfoCollection ListDirectory(SearchCondition searchCondition, bool alwaysIncludeDirectories) { return ListDirectory(null, searchCondition, alwaysIncludeDirectories); }

		public override IFileInfoCollection ListDirectory(string path) { return ListDirectory(path, null, false); }

		public override IFileInfoCollection ListDirectory(string path, SearchCondition searchCondition) { return ListDirectory(path, searchCondition, false); }

		/// <summary>The names in a directory (NLST).</summary>
		public override string[] ListName() { return ListName(null); }

		/// <summary>
		/// NameList and List differ only in the listing command passed to GetRawList; a null path
		/// lists the current directory.
		/// </summary>
		public override string[] ListName(string path) { return GetRawList(path, FtpListingCommand.NameList); }

		/// <summary>The lines of a directory listing as the server sends them (LIST).</summary>
		public override string[] ListRawName() { return ListRawName(null); }

		public override string[] ListRawName(string path) { return GetRawList(path, FtpListingCommand.List); }


		/// <summary>
		/// The file or directory at a path (MLST where the server offers it, else its parent's listing), or null when
		/// there is none.
		/// </summary>
		public override IFileInfo GetFileInfo(string path)
		{
			FileSystemPath.ValidateRemotePath(path, "path");
			// The bit must be set both in what FEAT announced and in enabledFeatures, so turning
			// the feature off locally forces the listing fallback.
			if ((serverFeatures & enabledFeatures & FtpFeatures.Mlsd) != 0)
			{
				FtpResponse response;
				try
				{
					// SendSimpleCommand does the locking; a 5xx reply means the path is unknown
					// and gives null, while any other FtpException, such as a 4xx or a dropped
					// connection, still propagates.
					response = SendSimpleCommand("MLST " + path);
				}
				catch (FtpException ex) when (ex.Response != null && ex.Response.Group == 5)
				{
					return null;
				}
				// The facts line is parsed as a machine listing entry, which holds the type, size
				// and time facts of the single item.
				return FtpFileInfo.Parse(this, FtpProtocolHelper.ParseMachineListingFacts(response.RawResponse), FtpListingCommand.MachineProcessingList);
			}
			// The fallback lists the parent directory and returns the first entry whose name
			// equals the last path segment with a case-sensitive ordinal comparison; for
			// "/pub/a.txt" it lists "/pub" and looks for "a.txt".
			string name = GetFileName(path);
			foreach (IFileInfo item in ListDirectory(GetDirectoryName(path)))
				if (item.Name == name)
					return item;
			return null;
		}

		/// <summary>Renames or moves a file or directory (RNFR, RNTO).</summary>
		public override void Rename(string path, string newPath)
		{
			// Both paths are checked before the lock is taken, so a bad argument never touches the
			// connection.
			FileSystemPath.ValidateRemotePath(path, "path");
			FileSystemPath.ValidateRemotePath(newPath, "newPath");
			AcquireLock();
			try
			{
				EnsureConnected();
				// RNFR must be answered 3xx (pending further information) before RNTO can be sent;
				// a 2xx or 5xx there ends the rename before RNTO is written.
				WriteCommand("RNFR " + path);
				ReadResponse(3);
				WriteCommand("RNTO " + newPath);
				ReadResponse(2);
				// The renamed item may be the cached working directory or one of its parents, so
				// the cache is dropped and the next use asks the server again.
				cachedWorkingDirectory = null;
			}
			catch (Exception ex)
			{
				// HandleException runs before the rethrow, and the finally block then releases the
				// lock on both the success and the failure path.
				HandleException(ex);
				throw;
			}
			finally
			{
				ReleaseLock();
			}
		}

		/// <summary>Sets the permissions of a remote file (SITE CHMOD) from their UNIX bits, e.g. 0x1ED for 755.</summary>
		public void SetFilePermissions(string remotePath, int permissions)
		{
			// The mask keeps 12 bits (octal 7777: setuid, setgid, sticky and rwx for three
			// classes) and prints them in base 8; 0x1ED is 493, and 493 & 0xFFF = 493, which
			// prints as "755".
			SetFilePermissions(remotePath, Convert.ToString(permissions & 0xFFF, 8));
		}

		/// <summary>Sets the permissions of a remote file (SITE CHMOD).</summary>
		public void SetFilePermissions(string remotePath, FtpFilePermissions permissions)
		{
			// The enum is cast to its integer value, so its members are expected to hold the UNIX
			// permission bits.
			SetFilePermissions(remotePath, (int)permissions);
		}

		/// <summary>Sets the permissions of a remote file (SITE CHMOD) from their octal text, e.g. "755".</summary>
		public void SetFilePermissions(string remotePath, string permissions)
		{
			// The text is sent as given without checking that it is octal; only null or empty text
			// is rejected.
			FileSystemPath.ValidateRemotePath(remotePath, "remotePath");
			if (string.IsNullOrEmpty(permissions))
				throw new ArgumentException("Permissions cannot be empty.", "permissions");
			// SendSimpleCommand handles the lock and the reply, so a server that refuses SITE
			// CHMOD surfaces as an exception from there.
			SendSimpleCommand("SITE CHMOD " + permissions + " " + remotePath);
		}

		/// <summary>Occurs when a BeginSetFilePermissions call completes.</summary>
		public event EventHandler<AsyncMethodCompletedEventArgs> SetFilePermissionsCompleted;

		/// <summary>
		/// Unlike the handlers that go through RaiseCompleted, this one always runs the event on
		/// the calling thread, even when a SynchronizingObject is set.
		/// </summary>
		protected virtual void OnSetFilePermissionsCompleted(IAsyncResult asyncResult)
		{
			EventHandler<AsyncMethodCompletedEventArgs> handler = SetFilePermissionsCompleted;
			if (handler != null)
				handler(this, new AsyncMethodCompletedEventArgs(asyncResult));
		}

		public IAsyncResult BeginSetFilePermissions(string remotePath, int permissions, AsyncCallback callback, object state)
		{
			FileSystemPath.ValidateRemotePath(remotePath, "remotePath");
			// The path is validated on the caller's thread, so a bad path throws at once instead
			// of surfacing at the End call; the permissions are queued as the integer form.
			return BeginAsyncMethodCore(callback, state, FtpMethodInfoStore.SetFilePermissions, new object[] { remotePath, permissions });
		}

		/// <summary>Downloads the rest of a remote file, appending to the local file from its length.</summary>
		public long ResumeDownloadFile(string remotePath, string localPath)
		{
			// The remote size is fetched and then discarded.
			long remoteSize;
			return ResumeDownloadFile(remotePath, localPath, out remoteSize);
		}

		public long ResumeDownloadFile(string remotePath, string localPath, out long remoteSize)
		{
			// The remote size is read first, so a missing remote file throws before anything local
			// is checked.
			remoteSize = GetFileLength(remotePath);
			// A missing local file counts as length 0, which makes the resume a full download.
			long offset = File.Exists(localPath) ? new FileInfo(localPath).Length : 0;
			// -1 means nothing is left to fetch, which includes a local file as long as or longer
			// than the remote one and an empty remote file.
			if (offset >= remoteSize)
				return -1;
			// The same offset is used on both sides: with remote 1000 bytes and local 400, the
			// download starts at remote byte 400 and writes from local byte 400 onward.
			return DownloadFile(remotePath, localPath, offset, offset);
		}

		/// <summary>Uploads the rest of a local file, writing the remote file from its length.</summary>
		public long ResumeUploadFile(string localPath, string remotePath)
		{
			// The remote length is the number of bytes already uploaded; a missing remote file
			// starts the upload at 0.
			long offset = RemoteLengthOrZero(remotePath);
			// -1 means the remote copy is already at least as long as the local file;
			// FileInfo.Length throws if the local file does not exist.
			if (offset >= new FileInfo(localPath).Length)
				return -1;
			return UploadFile(localPath, remotePath, offset, offset, -1);
		}

		/// <summary>
		/// The stream must support Length and Seek, because the source is positioned at the remote
		/// length before the upload; a non-seekable stream throws NotSupportedException here.
		/// </summary>
		public long ResumeUploadFile(Stream sourceStream, string remotePath)
		{
			long offset = RemoteLengthOrZero(remotePath);
			if (offset >= sourceStream.Length)
				return -1;
			// With a remote length of 300 the source is moved to byte 300 and STOR resumes at
			// remote byte 300, so the two offsets stay aligned.
			sourceStream.Seek(offset, SeekOrigin.Begin);
			// The -1 length is handed to UploadFile unchanged with the remote offset.
			return UploadFile(sourceStream, remotePath, offset, -1);
		}

		long RemoteLengthOrZero(string remotePath)
		{
			// This costs two round trips, an existence check and then SIZE, and each of them goes
			// through its own public method.
			return FileExists(remotePath) ? GetFileLength(remotePath) : 0;
		}

		/// <summary>The server name, port, <see cref="TlsSettings"/> and <see cref="SecurityMode"/> of the last Connect.</summary>
		public object[] GetConnectionParameters() { return connectionParameters; }

		/// <summary>The user name, password and account of the last Authenticate.</summary>
		public object[] GetAuthenticationParameters() { return authenticationParameters; }

		/// <summary>
		/// The caller must hold the lock; the reply must be 2xx and its text must be a bare decimal
		/// number, otherwise long.Parse throws FormatException.
		/// </summary>
		long QueryFileLength(string remotePath)
		{
			// The size depends on the transfer type (servers may refuse it in ASCII), so it is asked in the type a transfer uses.
			if (sentTransferType != (int)fileTransferType)
				SetTransferType(fileTransferType);
			WriteCommand("SIZE " + remotePath);
			// For a reply "213 1048576" the description "1048576" is trimmed and parsed with the
			// invariant culture, giving 1048576.
			return long.Parse(ReadResponse(2).Description.Trim(), System.Globalization.CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The caller must hold the lock; a reply other than 2xx is not accepted by
		/// ReadResponse(2).
		/// </summary>
		void MakeDirectory(string remotePath)
		{
			WriteCommand("MKD " + remotePath);
			ReadResponse(2);
		}

		// A path with its trailing separator removed (not the root).
		static string TrimTrailingSeparator(string remotePath)
		{
			// Only separators are stripped from the end: "/pub/dir//" becomes "/pub/dir", while
			// the one-character root "/" stays as it is.
			return remotePath.Length > 1 ? remotePath.TrimEnd('/') : remotePath;
		}

		static string GetChangeDirectoryCommand(string remotePath)
		{
			// The path is appended unquoted, so it is sent exactly as given, spaces included.
			return "CWD " + remotePath;
		}

		// The path argument of MLSD/MLST: LIST options ("-la") are dropped.
		static string RemoveListOptions(string arguments)
		{
			// Null and empty input are returned unchanged.
			if (string.IsNullOrEmpty(arguments))
				return arguments;
			// Each leading option word is dropped together with the spaces after it: "-la /pub"
			// gives "/pub", "-l -a dir" gives "dir", and "-la" alone gives "".
			while (arguments.StartsWith("-", StringComparison.Ordinal))
			{
				int space = arguments.IndexOf(' ');
				arguments = space < 0 ? "" : arguments.Substring(space + 1).TrimStart();
			}
			return arguments;
		}

		// MLST facts of a path, or null when the server does not know it (5xx).
		string MachineListing(string remotePath)
		{
			// The caller must hold the lock; reading with 0 accepts any reply group, so a failure
			// comes back as a reply and not as an exception.
			WriteCommand("MLST " + remotePath);
			FtpResponse response = ReadResponse(0);
			// Any reply group other than 2, not only 5xx, gives null; the facts are lowercased so
			// the type checks below match however the server spells the case.
			return response.Group == 2 ? FtpProtocolHelper.ParseMachineListingFacts(response.RawResponse).ToLowerInvariant() : null;
		}

		bool QueryFileExists(string remotePath)
		{
			// The MLST path needs the feature bit set both in FEAT and in enabledFeatures, as in
			// GetFileInfo.
			if ((serverFeatures & enabledFeatures & FtpFeatures.Mlsd) != 0)
			{
				string facts = MachineListing(remotePath);
				// Only the type=file fact counts, so a directory at the path gives false.
				return facts != null && facts.Contains("type=file;");
			}
			// Without MLST, any 2xx reply to MDTM is taken as proof that a file exists at the
			// path.
			WriteCommand("MDTM " + remotePath);
			return ReadResponse(0).Group == 2;
		}

		bool QueryDirectoryExists(string remotePath)
		{
			// With MLST, current, parent and ordinary directory entries all count as directories.
			if ((serverFeatures & enabledFeatures & FtpFeatures.Mlsd) != 0)
			{
				string facts = MachineListing(remotePath);
				return facts != null && (facts.Contains("type=dir;") || facts.Contains("type=cdir;") || facts.Contains("type=pdir;"));
			}
			// The working directory is saved before the probe so it can be restored afterwards;
			// this must come before the CWD that changes it.
			WriteCommand("PWD");
			string current = FtpProtocolHelper.ParseWorkingDirectory(ReadResponse(2).RawResponse);
			WriteCommand("CWD " + remotePath);
			// A failed CWD leaves the working directory where it was, so no restore is needed on
			// the false path.
			if (ReadResponse(0).Group != 2)
				return false;
			// On success the session is moved back to the saved directory, so the check leaves the
			// working directory as it found it; cachedWorkingDirectory is not touched.
			WriteCommand("CWD " + current);
			ReadResponse(2);
			return true;
		}

		#region The engine's hooks

		internal override FileSystemFeatures Features
		{
			// Resume is offered in both directions because uploads and downloads both pass a
			// remote offset on to REST.
			get { return FileSystemFeatures.ListDirectory | FileSystemFeatures.CopyFileFromAnotherFileSystem | FileSystemFeatures.CopyFileToAnotherFileSystem | FileSystemFeatures.ResolveSymlink | FileSystemFeatures.ResumeCopyFrom | FileSystemFeatures.ResumeCopyTo; }
		}

		/// <summary>
		/// A new session with this one's settings and handlers, for a transfer thread; it connects and logs in with
		/// <see cref="GetConnectionParameters"/> and <see cref="GetAuthenticationParameters"/>.
		/// </summary>
		internal override IFileSystem CreateInstance()
		{
			// The copy starts disconnected; it only holds what it needs to connect and log in
			// again later.
			Ftp ftp = new Ftp();
			CopySettingsTo(ftp);
			// Arrays are reference types, so the two sessions share the same parameter arrays, and
			// the proxy object is shared the same way.
			ftp.connectionParameters = connectionParameters;
			ftp.authenticationParameters = authenticationParameters;
			ftp.configuredProxy = configuredProxy;
			ftp.commandEncoding = commandEncoding;
			ftp.commandTimeout = commandTimeout;
			ftp.mode = mode;
			ftp.fileTransferType = fileTransferType;
			ftp.configuredTransferMode = configuredTransferMode;
			ftp.maxDownloadSpeed = maxDownloadSpeed;
			ftp.maxUploadSpeed = maxUploadSpeed;
			return ftp;
		}

		// Forgets an abort request that no operation took up.
		internal override void ResetState()
		{
			// Taken under syncRoot so it cannot overlap another thread's read or write of the flag
			// that takes the same lock.
			lock (syncRoot)
				abortRequested = false;
		}

		/// <summary>Uploads a stream into a remote file, written from destinationOffset (REST, STOR).</summary>
		public override long TransferDataFromStreamToFile(IFileSystem sourceFileSystem, IFileInfo sourceFile, Stream source, long sourceOffset, IFileInfo destinationFile, long destinationOffset, long length)
		{
			// The destination path is passed twice, and the source path is passed only when a
			// source file is given; the result is the byte count of the transfer.
			return UploadStream("STOR", destinationFile.FullName, destinationFile.FullName, sourceFileSystem as FileSystem, sourceFile == null ? null : sourceFile.FullName, source, destinationOffset, sourceOffset, length, false).BytesTransferred;
		}

		public override long TransferDataFromStreamToFile(IFileSystem sourceFileSystem, IFileInfo sourceFile, Stream source, IFileInfo destinationFile)
		{
			// Both offsets start at 0 and the length is -1.
			return TransferDataFromStreamToFile(sourceFileSystem, sourceFile, source, 0, destinationFile, 0, -1);
		}

		/// <summary>Downloads a remote file from sourceOffset to its end into a stream (REST, RETR).</summary>
		public override long TransferDataFromFileToStream(IFileInfo sourceFile, long sourceOffset, IFileSystem destinationFileSystem, IFileInfo destinationFile, Stream destinationStream, long length)
		{
			// The length argument is not passed on, so the download always runs from sourceOffset
			// to the end of the remote file.
			return TransferDataFromFileToStream(sourceFile, destinationFileSystem, destinationFile, destinationStream, false, sourceOffset);
		}

		internal override long TransferDataFromFileToStream(IFileInfo sourceFile, IFileSystem destinationFileSystem, IFileInfo destFile, Stream destinationStream, bool forComparison, long offset)
		{
			// The destination path is passed only when a destination file is given; the -1
			// argument is the expected length handed to DownloadStream.
			return DownloadStream("RETR " + sourceFile.FullName, false, sourceFile.FullName, -1, destinationFileSystem as FileSystem, destFile == null ? null : destFile.FullName, destinationStream, offset, false, forComparison);
		}

		// An End method ends each Begin form of its method: the overloads share one End.
		internal override object EndInvoke(IAsyncResult asyncResult, System.Reflection.MethodBase method)
		{
			AsyncResult result = asyncResult as AsyncResult;
			// Several Begin overloads queue different descriptors but share one End method; when
			// the result's method has the same Name as the one the End call passes, the result's
			// own descriptor is used, so the check against the queued call succeeds. If the names
			// differ, or the result is not an AsyncResult, the passed method is used as given.
			return base.EndInvoke(asyncResult, result != null && method != null && result.Method.Name == method.Name ? result.Method : method);
		}

		#endregion

		/// <summary>
		/// The difference between the server's clock and this one (server minus local), in whole seconds: the
		/// modification time of a file the server stores now (STOU, MDTM), which is then deleted.
		/// </summary>
		public TimeSpan GetServerTimeDifference()
		{
			// The local time is taken before the upload, so the time the upload takes is added to
			// the measured difference.
			DateTime now = DateTime.Now;
			// STOU makes the server choose a unique name, so the probe cannot overwrite an
			// existing file; the stream is empty, so only a zero-byte file is stored.
			string probe = UploadUniqueFile(new MemoryStream(new byte[0]));
			try
			{
				// The difference is rounded to whole seconds: a server time of 12:00:07 against a
				// local 12:00:05.4 gives 1.6 s and then 2 s; Math.Round rounds halves to even, so
				// 2.5 s gives 2.
				return TimeSpan.FromSeconds(Math.Round((GetLastWriteTime(probe) - now).TotalSeconds));
			}
			finally
			{
				// The probe is deleted in finally, so it is removed even when reading its time
				// fails; an error from the delete replaces any earlier one.
				DeleteFile(probe);
			}
		}

		/// <summary>
		/// Sets the permissions of the items of a remote directory that match the search condition (SITE CHMOD),
		/// entering its subdirectories as the <see cref="RecursionMode"/> says.
		/// </summary>
		public void SetMultipleFilesPermissions(string remotePath, FtpFilePermissions permissions, RecursionMode recursive, SearchCondition searchCondition)
		{
			// The enum is cast to its integer bits, then formatted as octal text by the next
			// overload.
			SetMultipleFilesPermissions(remotePath, (int)permissions, recursive, searchCondition);
		}

		public void SetMultipleFilesPermissions(string remotePath, int permissions, RecursionMode recursive, SearchCondition searchCondition)
		{
			// Uses the same 12-bit mask and base-8 text as SetFilePermissions, so 493 becomes
			// "755".
			SetMultipleFilesPermissions(remotePath, Convert.ToString(permissions & 0xFFF, 8), recursive, searchCondition);
		}

		public void SetMultipleFilesPermissions(string remotePath, string permissions, RecursionMode recursive, SearchCondition searchCondition)
		{
			// An empty path is allowed and lists the current working directory through null.
			FileSystemPath.ValidateRemotePathCanBeEmpty(remotePath, "remotePath");
			foreach (IFileInfo item in ListDirectory(string.IsNullOrEmpty(remotePath) ? null : remotePath))
			{
				// The match is computed once and drives both the recursion choice and the chmod of
				// the item itself.
				bool matches = item.Matches(searchCondition);
				// a directory's items first, while it can still be entered
				if (item.IsDirectory && (recursive == RecursionMode.ScanAllSubDirectories || (recursive == RecursionMode.ScanSubDirectoriesMatchingSearchCondition && matches)))
					SetMultipleFilesPermissions(item.FullName, permissions, recursive, searchCondition);
				// Directories that match are changed too, and each change is a separate SITE CHMOD
				// sent after the directory's own contents have been handled.
				if (matches)
					SetFilePermissions(item.FullName, permissions);
			}
		}

		/// <summary>Ends a <see cref="BeginAppendFile(Stream,string)"/>: the bytes appended.</summary>
		public long EndAppendFile(IAsyncResult asyncResult)
		{
			// The AppendFileFromPath descriptor is passed, so EndInvoke's name matching must
			// resolve results from the other append overloads.
			return (long)EndAsyncMethodCore(asyncResult, FtpMethodInfoStore.AppendFileFromPath);
		}

		#region The IRemoteFileSystem Begin/End pairs

		/// <summary>
		/// These events fire only when a Begin overload without a callback argument was used,
		/// because those overloads pass the matching OnXxxCompleted method as the callback.
		/// </summary>
		public event EventHandler<AsyncMethodCompletedEventArgs> KeepAliveCompleted;
		public event EventHandler<AsyncMethodCompletedEventArgs> ConnectCompleted;
		public event EventHandler<AsyncMethodCompletedEventArgs> DisconnectCompleted;
		public event EventHandler<AsyncMethodCompletedEventArgs> AuthenticateCompleted;
		public event EventHandler<AsyncMethodCompletedEventArgs> DownloadFileCompleted;
		public event EventHandler<AsyncMethodCompletedEventArgs> UploadFileCompleted;

		/// <summary>
		/// Nothing is raised when no handler is attached.
		/// </summary>
		void RaiseCompleted(EventHandler<AsyncMethodCompletedEventArgs> handler, IAsyncResult asyncResult)
		{
			if (handler == null)
				return;
			// With a SynchronizingObject set, the event is posted with BeginInvoke and this method
			// returns before the handler runs; otherwise the handler runs at once on the thread
			// that completed the operation.
			if (SynchronizingObject != null)
				SynchronizingObject.BeginInvoke(handler, new object[] { this, new AsyncMethodCompletedEventArgs(asyncResult) });
			else
				handler(this, new AsyncMethodCompletedEventArgs(asyncResult));
		}

		protected virtual void OnKeepAliveCompleted(IAsyncResult asyncResult) { RaiseCompleted(KeepAliveCompleted, asyncResult); }
		protected virtual void OnConnectCompleted(IAsyncResult asyncResult) { RaiseCompleted(ConnectCompleted, asyncResult); }
		protected virtual void OnDisconnectCompleted(IAsyncResult asyncResult) { RaiseCompleted(DisconnectCompleted, asyncResult); }
		protected virtual void OnAuthenticateCompleted(IAsyncResult asyncResult) { RaiseCompleted(AuthenticateCompleted, asyncResult); }
		protected virtual void OnDownloadFileCompleted(IAsyncResult asyncResult) { RaiseCompleted(DownloadFileCompleted, asyncResult); }
		protected virtual void OnUploadFileCompleted(IAsyncResult asyncResult) { RaiseCompleted(UploadFileCompleted, asyncResult); }

		/// <summary>
		/// The descriptor and the argument array are queued for BeginAsyncMethodCore, so the
		/// operation runs the matching synchronous method with those arguments.
		/// </summary>
		public IAsyncResult BeginKeepAlive(AsyncCallback callback, object state) { return BeginAsyncMethodCore(callback, state, FtpMethodInfoStore.KeepAlive, new object[0]); }
		public IAsyncResult BeginKeepAlive(object state) { return BeginKeepAlive(OnKeepAliveCompleted, state); }
		public IAsyncResult BeginKeepAlive() { return BeginKeepAlive(OnKeepAliveCompleted, null); }
		public void EndKeepAlive(IAsyncResult asyncResult) { EndAsyncMethodCore(asyncResult, FtpMethodInfoStore.KeepAlive); }

		/// <summary>
		/// The descriptor without a port is used here, so the port is chosen the same way a
		/// synchronous one-argument Connect chooses it.
		/// </summary>
		public IAsyncResult BeginConnect(string serverName, AsyncCallback callback, object state) { return BeginAsyncMethodCore(callback, state, FtpMethodInfoStore.Connect, new object[] { serverName }); }
		public IAsyncResult BeginConnect(string serverName, object state) { return BeginConnect(serverName, OnConnectCompleted, state); }
		public IAsyncResult BeginConnect(string serverName) { return BeginConnect(serverName, OnConnectCompleted, null); }
		/// <summary>
		/// The port form queues a different descriptor, and EndConnect relies on EndInvoke to
		/// resolve it.
		/// </summary>
		public IAsyncResult BeginConnect(string serverName, int serverPort, AsyncCallback callback, object state) { return BeginAsyncMethodCore(callback, state, FtpMethodInfoStore.ConnectToPort, new object[] { serverName, serverPort }); }
		public IAsyncResult BeginConnect(string serverName, int serverPort, object state) { return BeginConnect(serverName, serverPort, OnConnectCompleted, state); }
		public IAsyncResult BeginConnect(string serverName, int serverPort) { return BeginConnect(serverName, serverPort, OnConnectCompleted, null); }
		/// <summary>
		/// EndConnect passes the Connect descriptor for both Begin forms.
		/// </summary>
		public void EndConnect(IAsyncResult asyncResult) { EndAsyncMethodCore(asyncResult, FtpMethodInfoStore.Connect); }

		public IAsyncResult BeginDisconnect(AsyncCallback callback, object state) { return BeginAsyncMethodCore(callback, state, FtpMethodInfoStore.Disconnect, new object[0]); }
		public IAsyncResult BeginDisconnect(object state) { return BeginDisconnect(OnDisconnectCompleted, state); }
		public IAsyncResult BeginDisconnect() { return BeginDisconnect(OnDisconnectCompleted, null); }
		public void EndDisconnect(IAsyncResult asyncResult) { EndAsyncMethodCore(asyncResult, FtpMethodInfoStore.Disconnect); }

		/// <summary>
		/// Only the user name and the password are queued.
		/// </summary>
		public IAsyncResult BeginAuthenticate(string userName, string password, AsyncCallback callback, object state) { return BeginAsyncMethodCore(callback, state, FtpMethodInfoStore.Authenticate, new object[] { userName, password }); }
		public IAsyncResult BeginAuthenticate(string userName, string password, object state) { return BeginAuthenticate(userName, password, OnAuthenticateCompleted, state); }
		public IAsyncResult BeginAuthenticate(string userName, string password) { return BeginAuthenticate(userName, password, OnAuthenticateCompleted, null); }
		public void EndAuthenticate(IAsyncResult asyncResult) { EndAsyncMethodCore(asyncResult, FtpMethodInfoStore.Authenticate); }

		/// <summary>
		/// Four Begin forms queue four different descriptors, while EndDownloadFile passes only
		/// DownloadFile and relies on EndInvoke to map the others.
		/// </summary>
		public IAsyncResult BeginDownloadFile(string remotePath, Stream outputStream, AsyncCallback callback, object state) { return BeginAsyncMethodCore(callback, state, FtpMethodInfoStore.DownloadFileToStream, new object[] { remotePath, outputStream }); }
		public IAsyncResult BeginDownloadFile(string remotePath, Stream outputStream, object state) { return BeginDownloadFile(remotePath, outputStream, OnDownloadFileCompleted, state); }
		public IAsyncResult BeginDownloadFile(string remotePath, Stream outputStream) { return BeginDownloadFile(remotePath, outputStream, OnDownloadFileCompleted, null); }
		public IAsyncResult BeginDownloadFile(string remotePath, string localPath, AsyncCallback callback, object state) { return BeginAsyncMethodCore(callback, state, FtpMethodInfoStore.DownloadFile, new object[] { remotePath, localPath }); }
		public IAsyncResult BeginDownloadFile(string remotePath, string localPath, object state) { return BeginDownloadFile(remotePath, localPath, OnDownloadFileCompleted, state); }
		public IAsyncResult BeginDownloadFile(string remotePath, string localPath) { return BeginDownloadFile(remotePath, localPath, OnDownloadFileCompleted, null); }
		/// <summary>
		/// The remote offset is where RETR starts, sent as REST.
		/// </summary>
		public IAsyncResult BeginDownloadFile(string remotePath, Stream outputStream, long remoteOffset, AsyncCallback callback, object state) { return BeginAsyncMethodCore(callback, state, FtpMethodInfoStore.DownloadFileToStreamFromOffset, new object[] { remotePath, outputStream, remoteOffset }); }
		public IAsyncResult BeginDownloadFile(string remotePath, Stream outputStream, long remoteOffset, object state) { return BeginDownloadFile(remotePath, outputStream, remoteOffset, OnDownloadFileCompleted, state); }
		public IAsyncResult BeginDownloadFile(string remotePath, Stream outputStream, long remoteOffset) { return BeginDownloadFile(remotePath, outputStream, remoteOffset, OnDownloadFileCompleted, null); }
		/// <summary>
		/// The remote offset picks where reading starts on the server and the local offset picks
		/// where writing starts in the local file.
		/// </summary>
		public IAsyncResult BeginDownloadFile(string remotePath, string localPath, long remoteOffset, long localOffset, AsyncCallback callback, object state) { return BeginAsyncMethodCore(callback, state, FtpMethodInfoStore.DownloadFileFromOffset, new object[] { remotePath, localPath, remoteOffset, localOffset }); }
		public IAsyncResult BeginDownloadFile(string remotePath, string localPath, long remoteOffset, long localOffset, object state) { return BeginDownloadFile(remotePath, localPath, remoteOffset, localOffset, OnDownloadFileCompleted, state); }
		public IAsyncResult BeginDownloadFile(string remotePath, string localPath, long remoteOffset, long localOffset) { return BeginDownloadFile(remotePath, localPath, remoteOffset, localOffset, OnDownloadFileCompleted, null); }
		/// <summary>
		/// The result is unboxed to long, the byte count the download returns.
		/// </summary>
		public long EndDownloadFile(IAsyncResult asyncResult) { return (long)EndAsyncMethodCore(asyncResult, FtpMethodInfoStore.DownloadFile); }

		/// <summary>
		/// Each of these overloads queues its own descriptor; EndUploadFile passes only UploadFile.
		/// </summary>
		public IAsyncResult BeginUploadFile(Stream sourceStream, string remotePath, AsyncCallback callback, object state) { return BeginAsyncMethodCore(callback, state, FtpMethodInfoStore.UploadFileFromStream, new object[] { sourceStream, remotePath }); }
		public IAsyncResult BeginUploadFile(Stream sourceStream, string remotePath, object state) { return BeginUploadFile(sourceStream, remotePath, OnUploadFileCompleted, state); }
		public IAsyncResult BeginUploadFile(Stream sourceStream, string remotePath) { return BeginUploadFile(sourceStream, remotePath, OnUploadFileCompleted, null); }
		public IAsyncResult BeginUploadFile(string localPath, string remotePath, AsyncCallback callback, object state) { return BeginAsyncMethodCore(callback, state, FtpMethodInfoStore.UploadFile, new object[] { localPath, remotePath }); }
		public IAsyncResult BeginUploadFile(string localPath, string remotePath, object state) { return BeginUploadFile(localPath, remotePath, OnUploadFileCompleted, state); }
		public IAsyncResult BeginUploadFile(string localPath, string remotePath) { return BeginUploadFile(localPath, remotePath, OnUploadFileCompleted, null); }
		/// <summary>
		/// The length argument is queued with the remote offset, in the order the synchronous
		/// overload takes them.
		/// </summary>
		public IAsyncResult BeginUploadFile(Stream sourceStream, string remotePath, long remoteOffset, long length, AsyncCallback callback, object state) { return BeginAsyncMethodCore(callback, state, FtpMethodInfoStore.UploadFileFromStreamToOffset, new object[] { sourceStream, remotePath, remoteOffset, length }); }
		public IAsyncResult BeginUploadFile(Stream sourceStream, string remotePath, long remoteOffset, long length, object state) { return BeginUploadFile(sourceStream, remotePath, remoteOffset, length, OnUploadFileCompleted, state); }
		public IAsyncResult BeginUploadFile(Stream sourceStream, string remotePath, long remoteOffset, long length) { return BeginUploadFile(sourceStream, remotePath, remoteOffset, length, OnUploadFileCompleted, null); }
		/// <summary>
		/// This form takes the local offset before the remote one, unlike the download overload,
		/// which takes the remote offset first.
		/// </summary>
		public IAsyncResult BeginUploadFile(string localPath, string remotePath, long localOffset, long remoteOffset, long length, AsyncCallback callback, object state) { return BeginAsyncMethodCore(callback, state, FtpMethodInfoStore.UploadFileToOffset, new object[] { localPath, remotePath, localOffset, remoteOffset, length }); }
		public IAsyncResult BeginUploadFile(string localPath, string remotePath, long localOffset, long remoteOffset, long length, object state) { return BeginUploadFile(localPath, remotePath, localOffset, remoteOffset, length, OnUploadFileCompleted, state); }
		public IAsyncResult BeginUploadFile(string localPath, string remotePath, long localOffset, long remoteOffset, long length) { return BeginUploadFile(localPath, remotePath, localOffset, remoteOffset, length, OnUploadFileCompleted, null); }
		/// <summary>
		/// The result is unboxed to long, the byte count the upload returns.
		/// </summary>
		public long EndUploadFile(IAsyncResult asyncResult) { return (long)EndAsyncMethodCore(asyncResult, FtpMethodInfoStore.UploadFile); }

		#endregion
	}
}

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
		bool changeDirectoryBeforeListing;
		bool changeDirectoryBeforeFileOperation;

		public override bool ChangeDirectoryBeforeListing { get { return changeDirectoryBeforeListing; } set { changeDirectoryBeforeListing = value; } }

		public override bool ChangeDirectoryBeforeFileOperation { get { return changeDirectoryBeforeFileOperation; } set { changeDirectoryBeforeFileOperation = value; } }

		public override char[] DirectorySeparators { get { return new[] { '/' }; } }

		public override char[] InvalidPathChars { get { return FileSystemPath.Quatezo_BDI; } }

		public override string NormalizePath(string path) { return FileSystemPath.NormalizePath(path, '/'); }

		public override string CombinePath(string path1, string path2) { return FileSystemPath.Combine(path1, path2, '/'); }

		public override string GetDirectoryName(string path) { return FileSystemPath.GetRemoteDirectoryName(path); }

		public override string GetFileName(string path) { return FileSystemPath.GetRemoteFileName(path); }

		public override bool IsPathRooted(string path) { return FileSystemPath.IsPathRooted(path); }

		internal override void ValidatePath(string path, string paramName) { FileSystemPath.ValidateRemotePath(path, paramName); }

		internal override void ValidatePathCanBeEmpty(string path, string paramName) { FileSystemPath.ValidateRemotePathCanBeEmpty(path, paramName); }

		internal override CanGetStreamResult CanGetWriteStream { get { return CanGetStreamResult.Yes; } }

		internal override CanGetStreamResult CanGetReadStream { get { return CanGetStreamResult.Yes; } }

		internal override Stream GetReadStream(string path, long offset) { return GetDownloadStream(path, SeekOrigin.Begin, offset); }

		internal override Stream GetWriteStream(string path, long offset) { return GetUploadStream(path, offset); }

		public override IFileInfo CreateFileInfo(string path, FileAttributes attrs, long size, DateTime lastWriteTime)
		{
			return new FtpFileInfo(this, path, GetFileName(path), size, (attrs & FileAttributes.Directory) != 0 ? FtpFileType.Directory : FtpFileType.File, lastWriteTime);
		}

		public override IFileInfoCollection ListDirectory() { return ListDirectory(null, null, false); }

		public override IFileInfoCollection ListDirectory(SearchCondition searchCondition) { return ListDirectory(null, searchCondition, false); }

		public override IFileInfoCollection ListDirectory(SearchCondition searchCondition, bool alwaysIncludeDirectories) { return ListDirectory(null, searchCondition, alwaysIncludeDirectories); }

		public override IFileInfoCollection ListDirectory(string path) { return ListDirectory(path, null, false); }

		public override IFileInfoCollection ListDirectory(string path, SearchCondition searchCondition) { return ListDirectory(path, searchCondition, false); }

		/// <summary>The names in a directory (NLST).</summary>
		public override string[] ListName() { return ListName(null); }

		public override string[] ListName(string path) { return GetRawList(path, FtpListingCommand.NameList); }

		/// <summary>The lines of a directory listing as the server sends them (LIST).</summary>
		public override string[] ListRawName() { return ListRawName(null); }

		public override string[] ListRawName(string path) { return GetRawList(path, FtpListingCommand.List); }


		/// <summary>The file or directory at a path (MLST where the server offers it, else LIST).</summary>
		public override IFileInfo GetFileInfo(string path)
		{
			FileSystemPath.ValidateRemotePath(path, "path");
			if ((Quatezo_E8E & Quatezo_U7E & FtpFeatures.Mlsd) != 0)
				return FtpFileInfo.Parse(this, Quatezo_SV.Quatezo_CVI(Quatezo_CAF("MLST " + path).RawResponse), FtpListingCommand.MachineProcessingList);
			IFileInfoCollection items = ListDirectory(path);
			foreach (IFileInfo item in items)
				return item;
			throw new FtpException(string.Format("File or directory '{0}' was not found.", path), FtpExceptionStatus.ProtocolError);
		}

		/// <summary>Renames or moves a file or directory (RNFR, RNTO).</summary>
		public override void Rename(string path, string newPath)
		{
			FileSystemPath.ValidateRemotePath(path, "path");
			FileSystemPath.ValidateRemotePath(newPath, "newPath");
			Quatezo_R8E();
			try
			{
				Quatezo_C9E();
				Quatezo_DAF("RNFR " + path);
				Quatezo_EAF(3);
				Quatezo_DAF("RNTO " + newPath);
				Quatezo_EAF(2);
				Quatezo_NRI = null;
			}
			catch (Exception ex)
			{
				Quatezo_L9E(ex);
				throw;
			}
			finally
			{
				Quatezo_T8E();
			}
		}

		/// <summary>Sets the permissions of a remote file (SITE CHMOD) from their UNIX bits, e.g. 0x1ED for 755.</summary>
		public void SetFilePermissions(string remotePath, int permissions)
		{
			SetFilePermissions(remotePath, Convert.ToString(permissions & 0xFFF, 8));
		}

		/// <summary>Sets the permissions of a remote file (SITE CHMOD).</summary>
		public void SetFilePermissions(string remotePath, FtpFilePermissions permissions)
		{
			SetFilePermissions(remotePath, (int)permissions);
		}

		/// <summary>Sets the permissions of a remote file (SITE CHMOD) from their octal text, e.g. "755".</summary>
		public void SetFilePermissions(string remotePath, string permissions)
		{
			FileSystemPath.ValidateRemotePath(remotePath, "remotePath");
			if (string.IsNullOrEmpty(permissions))
				throw new ArgumentException("Permissions cannot be empty.", "permissions");
			Quatezo_CAF("SITE CHMOD " + permissions + " " + remotePath);
		}

		/// <summary>Occurs when a BeginSetFilePermissions call completes.</summary>
		public event EventHandler<AsyncMethodCompletedEventArgs> SetFilePermissionsCompleted;

		protected virtual void OnSetFilePermissionsCompleted(IAsyncResult asyncResult)
		{
			EventHandler<AsyncMethodCompletedEventArgs> handler = SetFilePermissionsCompleted;
			if (handler != null)
				handler(this, new AsyncMethodCompletedEventArgs(asyncResult));
		}

		public IAsyncResult BeginSetFilePermissions(string remotePath, int permissions, AsyncCallback callback, object state)
		{
			FileSystemPath.ValidateRemotePath(remotePath, "remotePath");
			return BeginAsyncMethodCore(callback, state, Quatezo_QV.SetFilePermissions, new object[] { remotePath, permissions });
		}

		/// <summary>Downloads the rest of a remote file, appending to the local file from its length.</summary>
		public long ResumeDownloadFile(string remotePath, string localPath)
		{
			long remoteSize;
			return ResumeDownloadFile(remotePath, localPath, out remoteSize);
		}

		public long ResumeDownloadFile(string remotePath, string localPath, out long remoteSize)
		{
			remoteSize = GetFileLength(remotePath);
			long offset = File.Exists(localPath) ? new FileInfo(localPath).Length : 0;
			if (offset >= remoteSize)
				return -1;
			return DownloadFile(remotePath, localPath, offset, offset);
		}

		/// <summary>Uploads the rest of a local file, writing the remote file from its length.</summary>
		public long ResumeUploadFile(string localPath, string remotePath)
		{
			long offset = RemoteLengthOrZero(remotePath);
			if (offset >= new FileInfo(localPath).Length)
				return -1;
			return UploadFile(localPath, remotePath, offset, offset, -1);
		}

		public long ResumeUploadFile(Stream sourceStream, string remotePath)
		{
			long offset = RemoteLengthOrZero(remotePath);
			if (offset >= sourceStream.Length)
				return -1;
			sourceStream.Seek(offset, SeekOrigin.Begin);
			return UploadFile(sourceStream, remotePath, offset, -1);
		}

		long RemoteLengthOrZero(string remotePath)
		{
			return FileExists(remotePath) ? GetFileLength(remotePath) : 0;
		}

		/// <summary>The server name, port, <see cref="TlsSettings"/> and <see cref="SecurityMode"/> of the last Connect.</summary>
		public object[] GetConnectionParameters() { return connectionParameters; }

		/// <summary>The user name, password and account of the last Authenticate.</summary>
		public object[] GetAuthenticationParameters() { return Quatezo_G4I; }

		long Quatezo_TVI(string remotePath)
		{
			Quatezo_DAF("SIZE " + remotePath);
			return long.Parse(Quatezo_EAF(2).Description.Trim(), System.Globalization.CultureInfo.InvariantCulture);
		}

		void Quatezo_BNG(string remotePath)
		{
			Quatezo_DAF("MKD " + remotePath);
			Quatezo_EAF(2);
		}

		// A path with its trailing separator removed (not the root).
		static string Quatezo_ZUI(string remotePath)
		{
			return remotePath.Length > 1 ? remotePath.TrimEnd('/') : remotePath;
		}

		static string Quatezo_OVI(string remotePath)
		{
			return "CWD " + remotePath;
		}

		// The path argument of MLSD/MLST: LIST options ("-la") are dropped.
		static string Quatezo_QAF(string arguments)
		{
			if (string.IsNullOrEmpty(arguments))
				return arguments;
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
			Quatezo_DAF("MLST " + remotePath);
			FtpResponse response = Quatezo_EAF(0);
			return response.Group == 2 ? Quatezo_SV.Quatezo_CVI(response.RawResponse).ToLowerInvariant() : null;
		}

		bool Quatezo_UVI(string remotePath)
		{
			if ((Quatezo_E8E & Quatezo_U7E & FtpFeatures.Mlsd) != 0)
			{
				string facts = MachineListing(remotePath);
				return facts != null && facts.Contains("type=file;");
			}
			Quatezo_DAF("MDTM " + remotePath);
			return Quatezo_EAF(0).Group == 2;
		}

		bool Quatezo_WVI(string remotePath)
		{
			if ((Quatezo_E8E & Quatezo_U7E & FtpFeatures.Mlsd) != 0)
			{
				string facts = MachineListing(remotePath);
				return facts != null && (facts.Contains("type=dir;") || facts.Contains("type=cdir;") || facts.Contains("type=pdir;"));
			}
			Quatezo_DAF("PWD");
			string current = Quatezo_SV.Quatezo_WUI(Quatezo_EAF(2).RawResponse);
			Quatezo_DAF("CWD " + remotePath);
			if (Quatezo_EAF(0).Group != 2)
				return false;
			Quatezo_DAF("CWD " + current);
			Quatezo_EAF(2);
			return true;
		}

		#region Left to the second FTP issue: engine hooks, time difference, async API

		internal override FileSystemFeatures Features { get { throw new NotImplementedException(); } }
		internal override IFileSystem CreateInstance() { throw new NotImplementedException(); }
		internal override void ResetState() { throw new NotImplementedException(); }
		public override long TransferDataFromStreamToFile(IFileSystem sourceFileSystem, IFileInfo sourceFile, Stream source, long sourceOffset, IFileInfo destinationFile, long destinationOffset, long length) { throw new NotImplementedException(); }
		public override long TransferDataFromStreamToFile(IFileSystem sourceFileSystem, IFileInfo sourceFile, Stream source, IFileInfo destinationFile) { throw new NotImplementedException(); }
		public override long TransferDataFromFileToStream(IFileInfo sourceFile, long sourceOffset, IFileSystem destinationFileSystem, IFileInfo destinationFile, Stream destinationStream, long length) { throw new NotImplementedException(); }
		internal override long TransferDataFromFileToStream(IFileInfo sourceFile, IFileSystem destinationFileSystem, IFileInfo destFile, Stream destinationStream, bool forComparison, long offset) { throw new NotImplementedException(); }
		public TimeSpan GetServerTimeDifference() { throw new NotImplementedException(); }

		event EventHandler<AsyncMethodCompletedEventArgs> IRemoteFileSystem.KeepAliveCompleted { add { throw new NotImplementedException(); } remove { } }
		event EventHandler<AsyncMethodCompletedEventArgs> IRemoteFileSystem.ConnectCompleted { add { throw new NotImplementedException(); } remove { } }
		event EventHandler<AsyncMethodCompletedEventArgs> IRemoteFileSystem.DisconnectCompleted { add { throw new NotImplementedException(); } remove { } }
		event EventHandler<AsyncMethodCompletedEventArgs> IRemoteFileSystem.AuthenticateCompleted { add { throw new NotImplementedException(); } remove { } }
		event EventHandler<AsyncMethodCompletedEventArgs> IRemoteFileSystem.DownloadFileCompleted { add { throw new NotImplementedException(); } remove { } }
		event EventHandler<AsyncMethodCompletedEventArgs> IRemoteFileSystem.UploadFileCompleted { add { throw new NotImplementedException(); } remove { } }
		IAsyncResult IRemoteFileSystem.BeginKeepAlive(AsyncCallback callback, object state) { throw new NotImplementedException(); }
		IAsyncResult IRemoteFileSystem.BeginKeepAlive(object state) { throw new NotImplementedException(); }
		IAsyncResult IRemoteFileSystem.BeginKeepAlive() { throw new NotImplementedException(); }
		void IRemoteFileSystem.EndKeepAlive(IAsyncResult asyncResult) { throw new NotImplementedException(); }
		IAsyncResult IRemoteFileSystem.BeginConnect(string serverName, AsyncCallback callback, object state) { throw new NotImplementedException(); }
		IAsyncResult IRemoteFileSystem.BeginConnect(string serverName, object state) { throw new NotImplementedException(); }
		IAsyncResult IRemoteFileSystem.BeginConnect(string serverName) { throw new NotImplementedException(); }
		IAsyncResult IRemoteFileSystem.BeginConnect(string serverName, int serverPort, AsyncCallback callback, object state) { throw new NotImplementedException(); }
		IAsyncResult IRemoteFileSystem.BeginConnect(string serverName, int serverPort, object state) { throw new NotImplementedException(); }
		IAsyncResult IRemoteFileSystem.BeginConnect(string serverName, int serverPort) { throw new NotImplementedException(); }
		void IRemoteFileSystem.EndConnect(IAsyncResult asyncResult) { throw new NotImplementedException(); }
		IAsyncResult IRemoteFileSystem.BeginDisconnect(AsyncCallback callback, object state) { throw new NotImplementedException(); }
		IAsyncResult IRemoteFileSystem.BeginDisconnect(object state) { throw new NotImplementedException(); }
		IAsyncResult IRemoteFileSystem.BeginDisconnect() { throw new NotImplementedException(); }
		void IRemoteFileSystem.EndDisconnect(IAsyncResult asyncResult) { throw new NotImplementedException(); }
		IAsyncResult IRemoteFileSystem.BeginAuthenticate(string userName, string password, AsyncCallback callback, object state) { throw new NotImplementedException(); }
		IAsyncResult IRemoteFileSystem.BeginAuthenticate(string userName, string password, object state) { throw new NotImplementedException(); }
		IAsyncResult IRemoteFileSystem.BeginAuthenticate(string userName, string password) { throw new NotImplementedException(); }
		void IRemoteFileSystem.EndAuthenticate(IAsyncResult asyncResult) { throw new NotImplementedException(); }
		IAsyncResult IRemoteFileSystem.BeginDownloadFile(string remotePath, Stream outputStream, AsyncCallback callback, object state) { throw new NotImplementedException(); }
		IAsyncResult IRemoteFileSystem.BeginDownloadFile(string remotePath, Stream outputStream, object state) { throw new NotImplementedException(); }
		IAsyncResult IRemoteFileSystem.BeginDownloadFile(string remotePath, Stream outputStream) { throw new NotImplementedException(); }
		IAsyncResult IRemoteFileSystem.BeginDownloadFile(string remotePath, string localPath, AsyncCallback callback, object state) { throw new NotImplementedException(); }
		IAsyncResult IRemoteFileSystem.BeginDownloadFile(string remotePath, string localPath, object state) { throw new NotImplementedException(); }
		IAsyncResult IRemoteFileSystem.BeginDownloadFile(string remotePath, string localPath) { throw new NotImplementedException(); }
		IAsyncResult IRemoteFileSystem.BeginDownloadFile(string remotePath, Stream outputStream, long remoteOffset, AsyncCallback callback, object state) { throw new NotImplementedException(); }
		IAsyncResult IRemoteFileSystem.BeginDownloadFile(string remotePath, Stream outputStream, long remoteOffset, object state) { throw new NotImplementedException(); }
		IAsyncResult IRemoteFileSystem.BeginDownloadFile(string remotePath, Stream outputStream, long remoteOffset) { throw new NotImplementedException(); }
		IAsyncResult IRemoteFileSystem.BeginDownloadFile(string remotePath, string localPath, long remoteOffset, long localOffset, AsyncCallback callback, object state) { throw new NotImplementedException(); }
		IAsyncResult IRemoteFileSystem.BeginDownloadFile(string remotePath, string localPath, long remoteOffset, long localOffset, object state) { throw new NotImplementedException(); }
		IAsyncResult IRemoteFileSystem.BeginDownloadFile(string remotePath, string localPath, long remoteOffset, long localOffset) { throw new NotImplementedException(); }
		long IRemoteFileSystem.EndDownloadFile(IAsyncResult asyncResult) { throw new NotImplementedException(); }
		IAsyncResult IRemoteFileSystem.BeginUploadFile(Stream sourceStream, string remotePath, AsyncCallback callback, object state) { throw new NotImplementedException(); }
		IAsyncResult IRemoteFileSystem.BeginUploadFile(Stream sourceStream, string remotePath, object state) { throw new NotImplementedException(); }
		IAsyncResult IRemoteFileSystem.BeginUploadFile(Stream sourceStream, string remotePath) { throw new NotImplementedException(); }
		IAsyncResult IRemoteFileSystem.BeginUploadFile(string localPath, string remotePath, AsyncCallback callback, object state) { throw new NotImplementedException(); }
		IAsyncResult IRemoteFileSystem.BeginUploadFile(string localPath, string remotePath, object state) { throw new NotImplementedException(); }
		IAsyncResult IRemoteFileSystem.BeginUploadFile(string localPath, string remotePath) { throw new NotImplementedException(); }
		IAsyncResult IRemoteFileSystem.BeginUploadFile(Stream sourceStream, string remotePath, long remoteOffset, long length, AsyncCallback callback, object state) { throw new NotImplementedException(); }
		IAsyncResult IRemoteFileSystem.BeginUploadFile(Stream sourceStream, string remotePath, long remoteOffset, long length, object state) { throw new NotImplementedException(); }
		IAsyncResult IRemoteFileSystem.BeginUploadFile(Stream sourceStream, string remotePath, long remoteOffset, long length) { throw new NotImplementedException(); }
		IAsyncResult IRemoteFileSystem.BeginUploadFile(string localPath, string remotePath, long localOffset, long remoteOffset, long length, AsyncCallback callback, object state) { throw new NotImplementedException(); }
		IAsyncResult IRemoteFileSystem.BeginUploadFile(string localPath, string remotePath, long localOffset, long remoteOffset, long length, object state) { throw new NotImplementedException(); }
		IAsyncResult IRemoteFileSystem.BeginUploadFile(string localPath, string remotePath, long localOffset, long remoteOffset, long length) { throw new NotImplementedException(); }
		long IRemoteFileSystem.EndUploadFile(IAsyncResult asyncResult) { throw new NotImplementedException(); }

		#endregion
	}
}

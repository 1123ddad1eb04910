/*
 * Maps the file system operations onto System.IO calls against the local disk. Listing wraps each
 * FileSystemInfo in a DiskFileInfo, counts every entry and keeps those that pass the search
 * condition or the directory rule. Transfers open a file stream with GetReadStream or
 * GetWriteStream and pass it, with the caller's other stream, to CopyData. CopyData copies in
 * blocks, checks both file systems for cancellation before each block and raises progress on each
 * side. A write from offset zero goes through DeferredFileStream, so the destination file is
 * created or emptied only when data or a flush reaches it.
 */
using System;
using System.IO;

namespace Quatezo.IO
{
	/// <summary>
	/// The local disk as a <see cref="FileSystem"/>, over System.IO. Relative paths are resolved
	/// against the process's current directory, as <see cref="DiskFileInfo"/> does.
	/// </summary>
	[global::System.ComponentModel.ToolboxItem(false)]
	public class DiskFileSystem : FileSystem, IDiskCompatibleFileSystem
	{
		/// <summary>
		/// 65536 bytes: the size of the buffer CopyData allocates on each call, and the most that
		/// one Read, and so one progress event, covers.
		/// </summary>
		private const int BufferSize = 0x10000;
		/// <summary>
		/// Built once at type initialization; CreateInstance makes fresh instances rather than
		/// handing this one out.
		/// </summary>
		private static readonly DiskFileSystem s_default = new DiskFileSystem();
		private bool _changeDirectoryBeforeListing;
		private bool _changeDirectoryBeforeFileOperation;

		/// <summary>
		/// Gets the shared instance that disk items report as their file system.
		/// </summary>
		public static DiskFileSystem Default
		{
			get { return s_default; }
		}

		/// <summary>
		/// Returns the exception unchanged, so System.IO errors such as IOException or
		/// UnauthorizedAccessException reach callers as thrown.
		/// </summary>
		internal override Exception WrapException(Exception exception)
		{
			return exception;
		}

		public override bool ChangeDirectoryBeforeListing
		{
			get { return _changeDirectoryBeforeListing; }
			set { _changeDirectoryBeforeListing = value; }
		}

		public override bool ChangeDirectoryBeforeFileOperation
		{
			get { return _changeDirectoryBeforeFileOperation; }
			set { _changeDirectoryBeforeFileOperation = value; }
		}

		public override char[] DirectorySeparators
		{
			// A new array on each call, so a caller may change it freely; where both separators
			// are the same character it appears twice.
			get { return new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar }; }
		}

		public override char[] InvalidPathChars
		{
			// Only the characters invalid anywhere in a path, not the wider set invalid in file
			// names.
			get { return Path.GetInvalidPathChars(); }
		}

		public override string GetCurrentDirectory()
		{
			return Directory.GetCurrentDirectory();
		}

		public override void SetCurrentDirectory(string path)
		{
			Directory.SetCurrentDirectory(path);
		}

		public override string NormalizePath(string path)
		{
			return FileSystemPath.NormalizePath(path, Path.DirectorySeparatorChar);
		}

		internal override CanGetStreamResult CanGetWriteStream
		{
			get { return CanGetStreamResult.Yes; }
		}

		internal override CanGetStreamResult CanGetReadStream
		{
			get { return CanGetStreamResult.Yes; }
		}

		public override IFileInfo CreateFileInfo(string path, FileAttributes attrs, long size, DateTime lastWriteTime)
		{
			// Builds the item from the given values alone; the disk is not consulted.
			return new DiskFileInfo(path, attrs, size, lastWriteTime);
		}

		public override void CreateDirectory(string path)
		{
			// Also creates missing parent directories, and does nothing when the directory already
			// exists.
			Directory.CreateDirectory(path);
		}

		/// <summary>
		/// Deletes an empty directory.
		/// </summary>
		public override void DeleteDirectory(string path)
		{
			// Non-recursive, so a directory that still has entries raises IOException.
			Directory.Delete(path);
		}

		public override IFileInfoCollection ListDirectory()
		{
			// These overloads all funnel into the three-argument ListDirectory, with null standing
			// for the current directory or for no condition, and false for the directory rule.
			return ListDirectory(null, null, false);
		}

		public override IFileInfoCollection ListDirectory(SearchCondition searchCondition)
		{
			return ListDirectory(null, searchCondition, false);
		}

		public override IFileInfoCollection ListDirectory(SearchCondition searchCondition, bool alwaysIncludeDirectories)
		{
			return ListDirectory(null, searchCondition, alwaysIncludeDirectories);
		}

		public override IFileInfoCollection ListDirectory(string path)
		{
			return ListDirectory(path, null, false);
		}

		public override IFileInfoCollection ListDirectory(string path, SearchCondition searchCondition)
		{
			return ListDirectory(path, searchCondition, false);
		}

		/// <summary>
		/// Lists the entries of path (the current directory when it is null or empty) that match
		/// searchCondition, and every subdirectory when alwaysIncludeDirectories is set.
		/// UnfilteredCount counts all entries.
		/// </summary>
		public override IFileInfoCollection ListDirectory(string path, SearchCondition searchCondition, bool alwaysIncludeDirectories)
		{
			if (string.IsNullOrEmpty(path))
				path = GetCurrentDirectory();

			DiskFileInfoCollection items = new DiskFileInfoCollection();
			// Reads only the immediate files and subdirectories of path; a missing directory
			// raises DirectoryNotFoundException.
			foreach (FileSystemInfo entry in new DirectoryInfo(path).GetFileSystemInfos())
			{
				DiskFileInfo item = new DiskFileInfo(entry);
				// Counted before filtering: ten entries with three matches give Count 3 and
				// UnfilteredCount 10.
				items.unfilteredCount++;
				// With alwaysIncludeDirectories set, a directory is kept whatever the condition
				// says; every other entry depends on Matches.
				if ((alwaysIncludeDirectories && item.IsDirectory) || item.Matches(searchCondition))
					items.Add(item);
			}
			return items;
		}

		public override string[] ListName()
		{
			return ListName(null);
		}

		public override string[] ListName(string path)
		{
			// Takes the names from an unfiltered ListDirectory, in the order it returns them.
			IFileInfoCollection items = ListDirectory(path);
			string[] names = new string[items.Count];
			for (int i = 0; i < names.Length; i++)
				names[i] = items[i].Name;
			return names;
		}

		public override string[] ListRawName()
		{
			// Gives exactly what ListName gives for the same path.
			return ListName(null);
		}

		public override string[] ListRawName(string path)
		{
			return ListName(path);
		}

		public override bool DirectoryExists(string directoryPath)
		{
			return Directory.Exists(directoryPath);
		}

		internal override void ValidatePath(string path, string paramName)
		{
			FileSystemPath.ValidateLocalPath(path, paramName);
		}

		internal override void ValidatePathCanBeEmpty(string path, string paramName)
		{
			FileSystemPath.ValidateLocalPathCanBeEmpty(path, paramName);
		}

		public override string CombinePath(string path1, string path2)
		{
			return FileSystemPath.Combine(path1, path2, Path.DirectorySeparatorChar);
		}

		public override string GetDirectoryName(string path)
		{
			return Path.GetDirectoryName(path);
		}

		public override string GetFileName(string path)
		{
			return Path.GetFileName(path);
		}

		public override bool IsPathRooted(string path)
		{
			return Path.IsPathRooted(path);
		}

		public override bool FileExists(string filePath)
		{
			return File.Exists(filePath);
		}

		public override void Rename(string path, string newPath)
		{
			// Directories are checked first; a path that is neither goes to File.Move, which
			// raises FileNotFoundException.
			if (Directory.Exists(path))
				Directory.Move(path, newPath);
			else
				File.Move(path, newPath);
		}

		public override void SetLastWriteTime(string path, DateTime lastWriteTime)
		{
			// Same dispatch as Rename; a missing path ends in File.SetLastWriteTime, which raises
			// FileNotFoundException.
			if (Directory.Exists(path))
				Directory.SetLastWriteTime(path, lastWriteTime);
			else
				File.SetLastWriteTime(path, lastWriteTime);
		}

		public override DateTime GetLastWriteTime(string path)
		{
			// A path that is neither file nor directory goes to File.GetLastWriteTime, which does
			// not throw for a missing file.
			return Directory.Exists(path) ? Directory.GetLastWriteTime(path) : File.GetLastWriteTime(path);
		}

		public override long GetFileLength(string filePath)
		{
			// FileInfo.Length throws FileNotFoundException when the path is missing or names a
			// directory.
			return new FileInfo(filePath).Length;
		}

		/// <summary>
		/// Returns the file or directory at path, or null when there is none.
		/// </summary>
		public override IFileInfo GetFileInfo(string path)
		{
			// Files are tried first; a directory fails File.Exists and is caught by the second
			// check.
			if (File.Exists(path))
				return new DiskFileInfo(new FileInfo(path));
			if (Directory.Exists(path))
				return new DiskFileInfo(new DirectoryInfo(path));
			return null;
		}

		public override void DeleteFile(string path)
		{
			// File.Delete does not throw when the file is already absent.
			File.Delete(path);
		}

		internal override FileSystemFeatures Features
		{
			get
			{
				return FileSystemFeatures.DiskFileSystemCompatible | FileSystemFeatures.ListDirectory | FileSystemFeatures.CopyFileFromAnotherFileSystem | FileSystemFeatures.CopyFileToAnotherFileSystem | FileSystemFeatures.ResumeCopyFrom | FileSystemFeatures.ResumeCopyTo | FileSystemFeatures.StoreFileAttributes;
			}
		}

		/// <summary>
		/// A new instance with this one's handlers, for a transfer thread.
		/// </summary>
		internal override IFileSystem CreateInstance()
		{
			DiskFileSystem fileSystem = new DiskFileSystem();
			CopySettingsTo(fileSystem);
			return fileSystem;
		}

		internal override void ResetState()
		{
		}

		internal override Stream GetWriteStream(string path, long offset)
		{
			// Offset zero or less defers creation and truncation to DeferredFileStream. A positive
			// offset opens or creates the file without truncating, so bytes before the offset and
			// beyond the written range stay; seeking past the end is allowed and the file grows at
			// the first write.
			if (offset <= 0)
				return new DeferredFileStream(path);
			FileStream stream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write);
			stream.Seek(offset, SeekOrigin.Begin);
			return stream;
		}

		internal override Stream GetReadStream(string path, long offset)
		{
			// FileShare.Read lets other readers open the file during the copy but blocks writers.
			FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
			stream.Seek(offset, SeekOrigin.Begin);
			return stream;
		}

		public void SetFileAttributes(IFileInfo info, FileAttributes attributes)
		{
			SetFileAttributes(info.FullName, attributes);
		}

		public void SetFileAttributes(string file, FileAttributes attributes)
		{
			File.SetAttributes(file, attributes);
		}

		/// <summary>
		/// Writes length bytes (all, when length is -1) of source into the destination file from
		/// destinationOffset. The source stream is read from where it stands.
		/// </summary>
		public override long TransferDataFromStreamToFile(IFileSystem sourceFileSystem, IFileInfo sourceFile, Stream source, long sourceOffset, IFileInfo destinationFile, long destinationOffset, long length)
		{
			// Only the destination is disposed here, even when CopyData throws on cancellation;
			// the source stream stays the caller's. sourceOffset does not move the source and
			// feeds only totals and progress.
			using (Stream destination = GetWriteStream(destinationFile.FullName, destinationOffset))
			{
				return CopyData(TransferState.Uploading, sourceFileSystem as FileSystem, sourceFile, source, sourceOffset, destinationFile, destination, destinationOffset, length);
			}
		}

		public override long TransferDataFromStreamToFile(IFileSystem sourceFileSystem, IFileInfo sourceFile, Stream source, IFileInfo destinationFile)
		{
			return TransferDataFromStreamToFile(sourceFileSystem, sourceFile, source, 0, destinationFile, 0, -1);
		}

		/// <summary>
		/// Writes length bytes (all, when length is -1) of the source file from sourceOffset into
		/// destinationStream.
		/// </summary>
		public override long TransferDataFromFileToStream(IFileInfo sourceFile, long sourceOffset, IFileSystem destinationFileSystem, IFileInfo destinationFile, Stream destinationStream, long length)
		{
			using (Stream source = GetReadStream(sourceFile.FullName, sourceOffset))
			{
				// The destination stream belongs to the caller and is not disposed; only the file
				// opened here is.
				return CopyData(TransferState.Downloading, destinationFileSystem as FileSystem, sourceFile, source, sourceOffset, destinationFile, destinationStream, 0, length);
			}
		}

		internal override long TransferDataFromFileToStream(IFileInfo sourceFile, IFileSystem destinationFileSystem, IFileInfo destFile, Stream destinationStream, bool forComparison, long offset)
		{
			using (Stream source = GetReadStream(sourceFile.FullName, offset))
			{
				// Comparing also stops CopyData from reporting blocks to the other file system.
				return CopyData(forComparison ? TransferState.Comparing : TransferState.Downloading, destinationFileSystem as FileSystem, sourceFile, source, offset, destFile, destinationStream, 0, -1);
			}
		}

		/// <summary>
		/// The buffered copy behind the TransferData methods. Each block raises Progress on this
		/// file system and on the other side with the bytes so far; a Cancel on either file system
		/// stops the copy.
		/// </summary>
		private long CopyData(TransferState state, FileSystem otherFileSystem, IFileInfo sourceFile, Stream source, long sourceOffset, IFileInfo destinationFile, Stream destination, long destinationOffset, long length)
		{
			bool upload = state == TransferState.Uploading;
			// total only feeds progress. With length -1, a seekable source of 1000 bytes at
			// position 200 gives 800; an unseekable one with a sourceFile of length 1000 and
			// sourceOffset 200 also gives 800; otherwise 0.
			long total = length >= 0 ? length : (source.CanSeek ? source.Length - source.Position : (sourceFile != null ? sourceFile.Length - sourceOffset : 0));
			byte[] buffer = new byte[BufferSize];
			long transferred = 0;
			int read;
			// A negative length copies until Read returns nothing.
			while (length < 0 || transferred < length)
			{
				// Checked before each block on both sides, so a cancellation takes effect within
				// one buffer.
				CheckForCancelation();
				if (otherFileSystem != null)
					otherFileSystem.CheckForCancelation();

				// For length 100000 the first read asks for 65536 and the second for 34464; the
				// cast is safe since the minimum never exceeds 65536.
				read = source.Read(buffer, 0, length < 0 ? buffer.Length : (int) Math.Min(buffer.Length, length - transferred));
				// A source that ends early stops the copy, and the return value is then less than
				// length.
				if (read <= 0)
					break;
				destination.Write(buffer, 0, read);
				transferred += read;
				// Event arguments are built only when someone listens.
				if (HasProgressHandlers)
				{
					OnProgress(Block(state));
				}
				// The other side of a copy hears of each block too: a destination as Uploading, a source as Downloading.
				if (otherFileSystem != null && otherFileSystem != this && state != TransferState.Comparing && otherFileSystem.HasProgressHandlers)
				{
					otherFileSystem.OnProgress(Block(upload ? TransferState.Downloading : TransferState.Uploading));
				}
			}
			// With a DeferredFileStream this flush creates or empties the file even when no bytes
			// were copied, so an empty source still yields an empty destination.
			destination.Flush();
			return transferred;

			// Reads transferred and read as they stand at each call. When uploading, the other
			// file system is the source and this one the destination; otherwise the roles swap.
			FileSystemProgressEventArgs Block(TransferState blockState)
			{
				return new FileSystemProgressEventArgs(AsyncStateObject, blockState, transferred, read, upload ? otherFileSystem : this, sourceFile != null ? sourceFile.FullName : null, sourceFile, upload ? this : otherFileSystem, destinationFile != null ? destinationFile.FullName : null, destinationFile, source, sourceOffset, destinationOffset, total, destination, false);
			}
		}

		/// <summary>
		/// A write stream from the start of a file that creates or empties the file only at its first
		/// write or flush, so a copy whose source cannot be read leaves the destination as it was.
		/// </summary>
		private sealed class DeferredFileStream : Stream
		{
			private readonly string _path;
			private FileStream _stream;

			public DeferredFileStream(string path)
			{
				_path = path;
			}

			private FileStream File
			{
				// Opened with FileMode.Create, which creates or truncates. Any member that touches
				// File opens it, including Length, Position, Seek and SetLength, not only Write
				// and Flush.
				get { return _stream ?? (_stream = new FileStream(_path, FileMode.Create, FileAccess.Write)); }
			}

			public override bool CanRead { get { return false; } }
			/// <summary>
			/// Reported as seekable before any file exists; seeking opens the file.
			/// </summary>
			public override bool CanSeek { get { return true; } }
			public override bool CanWrite { get { return true; } }
			public override long Length { get { return File.Length; } }
			public override long Position { get { return File.Position; } set { File.Position = value; } }
			public override void Flush() { File.Flush(); }
			/// <summary>
			/// Write-only, so reading always throws NotSupportedException.
			/// </summary>
			public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
			public override long Seek(long offset, SeekOrigin origin) { return File.Seek(offset, origin); }
			public override void SetLength(long value) { File.SetLength(value); }
			public override void Write(byte[] buffer, int offset, int count) { File.Write(buffer, offset, count); }

			protected override void Dispose(bool disposing)
			{
				// A stream that was never opened disposes nothing and leaves the disk untouched.
				if (disposing && _stream != null)
					_stream.Dispose();
				base.Dispose(disposing);
			}
		}
	}
}

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using Quatezo.Diagnostics;

namespace Quatezo.IO {
    /// <summary>
    /// The FileSystem class supports reading from and writing to a file system that can be used to access local disk files, remote disk files or any form of storage.
    /// </summary>
    [global::System.ComponentModel.ToolboxItem(false)]
    public abstract class FileSystem : Component, IFileSystem {

		object _asyncState = null;
		private EventHandler<AsyncMethodCompletedEventArgs> _getDirectorySizeCompleted;
		private EventHandler<AsyncMethodCompletedEventArgs> _deleteDirectoryCompleted;
		private int _uniqueId;
		private LoopState _loopState;
		private int _loopDepth;
		private TransferConfirmEventHandler _transferConfirm;
		private int _threadId;
		private FileSystemProgressEventHandler _progress;
		private int _progressTickCount;
		private long _progressBytes;
		private long _progressLastBytes;
		private TransferThreadState _threadState;
		
		private const int DEFAULT_BYTES_PER_SECOND_UPDATE_INTERVAL = 400;
		private static int _bytesPerSecondUpdateInterval = DEFAULT_BYTES_PER_SECOND_UPDATE_INTERVAL;

		/// <summary>
		/// The default date and time used for file information objects created without a known date.
		/// </summary>
		public static DateTime DefaultFileDateTime = new DateTime(2000, 1, 1);
		public static FileComparer FileSizeComparer = new FileSizeComparer();
		public static FileComparer FileSizeComparerWithResumabilityCheck = new FileSizeComparer(true);
		public static FileComparer FileContentComparer = new FileContentComparer();
		public static FileComparer FileContentComparerWithResumabilityCheck = new FileContentComparer(true);
		public static FileComparer FileAttributesComparer = new FileAttributesComparer();
		public static FileComparer FileNameComparer = new FileNameComparer();
		public static FileComparer FileNameComparerCaseSensitive = new FileNameComparer(false);
		public static FileComparer FileLastWriteTimeComparer = new FileLastWriteTimeComparer();

		/// <summary>
		/// Initializes a new instance of the <see cref="FileSystem"/> class.
		/// </summary>
		protected FileSystem() {
		}

		#region Abstract Members

		internal abstract Exception WrapException(Exception exception);

		public abstract bool ChangeDirectoryBeforeListing { get; set; }

		public abstract bool ChangeDirectoryBeforeFileOperation { get; set; }

		public abstract char[] DirectorySeparators { get; }

		public abstract char[] InvalidPathChars { get; }

		public abstract string GetCurrentDirectory();

		public abstract void SetCurrentDirectory(string path);

		public abstract string NormalizePath(string path);

		internal abstract CanGetStreamResult CanGetWriteStream { get; }

		internal abstract CanGetStreamResult CanGetReadStream { get; }

		public abstract IFileInfo CreateFileInfo(string path, FileAttributes attrs, long size, DateTime lastWriteTime);

		public abstract void CreateDirectory(string path);

		public abstract void DeleteDirectory(string path);

		public abstract IFileInfoCollection ListDirectory();

		public abstract IFileInfoCollection ListDirectory(SearchCondition searchCondition);

		public abstract IFileInfoCollection ListDirectory(SearchCondition searchCondition, bool alwaysIncludeDirectories);

		public abstract IFileInfoCollection ListDirectory(string path);

		public abstract IFileInfoCollection ListDirectory(string path, SearchCondition searchCondition);

		public abstract IFileInfoCollection ListDirectory(string path, SearchCondition searchCondition, bool alwaysIncludeDirectories);

		public abstract string[] ListName();

		public abstract string[] ListName(string path);

		public abstract string[] ListRawName();

		public abstract string[] ListRawName(string path);

		public abstract bool DirectoryExists(string directoryPath);

		internal abstract void ValidatePath(string path, string paramName);

		internal abstract void ValidatePathCanBeEmpty(string path, string paramName);

		public abstract string CombinePath(string path1, string path2);

		public abstract string GetDirectoryName(string path);

		public abstract string GetFileName(string path);

		public abstract bool IsPathRooted(string path);

		public abstract bool FileExists(string filePath);

		public abstract void Rename(string path, string newPath);

		public abstract void SetLastWriteTime(string path, DateTime lastWriteTime);

		public abstract DateTime GetLastWriteTime(string path);

		public abstract long GetFileLength(string filePath);

		public abstract long TransferDataFromStreamToFile(IFileSystem sourceFileSystem, IFileInfo sourceFile, Stream source, long sourceOffset, IFileInfo destinationFile, long destinationOffset, long length);

		public abstract long TransferDataFromStreamToFile(IFileSystem sourceFileSystem, IFileInfo sourceFile, Stream source, IFileInfo destinationFile);

		public abstract long TransferDataFromFileToStream(IFileInfo sourceFile, long sourceOffset, IFileSystem destinationFileSystem, IFileInfo destinationFile, Stream destinationStream, long length);

		internal abstract long TransferDataFromFileToStream(IFileInfo sourceFile, IFileSystem destinationFileSystem, IFileInfo destFile, Stream destinationStream, bool forComparison, long offset);

		internal abstract Stream GetWriteStream(string path, long offset);

		internal abstract Stream GetReadStream(string path, long offset);

		public abstract IFileInfo GetFileInfo(string path);

		public abstract void DeleteFile(string path);

		internal abstract FileSystemFeatures Features { get; }

		internal abstract IFileSystem CreateInstance();

		internal abstract void ResetState();

		#endregion
		
		/// <summary>
		/// Retrieves a <see cref="FileSystemTransferStatistics"/> object that has been initailized with the last file transfer which used this <see cref="FileSystem"/> instance.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public FileSystemTransferStatistics LastTransferStatistics {
			get { return _lastTransferStatistics; }
			internal set { _lastTransferStatistics = value; }
		} FileSystemTransferStatistics _lastTransferStatistics = new FileSystemTransferStatistics();
		
		/// <summary>
		/// Starts method on an AsyncResult and records the caller's state for progress events. A
		/// null argument array becomes a single null argument.
		/// </summary>
		internal virtual IAsyncResult InvokeAsync(AsyncCallback callback, object asyncState, MethodInfo method, params object[] callParams) {
			if (callParams == null) {
				callParams = new object[1];
			}

			AsyncResult result = new AsyncResult(this, method, callback, asyncState, callParams);
			_asyncState = asyncState;
			result.Process();

			return result;
		}

		internal IAsyncResult BeginInvokeMethod(AsyncCallback callback, object asyncState, MethodInfo method, params object[] callParams) => InvokeAsync(callback, asyncState, method, callParams);

		internal IAsyncResult BeginAsyncMethodCore(AsyncCallback callback, object asyncState, MethodInfo method, params object[] callParams) => InvokeAsync(callback, asyncState, method, callParams);
		
		/// <summary>
		/// Finishes an async call. A foreign or mismatched IAsyncResult is rejected. An exception
		/// returned by the call is rethrown, and anything other than a FileOperationException is
		/// wrapped in one with AsyncCallError.
		/// </summary>
		internal virtual object EndInvoke(IAsyncResult asyncResult, MethodBase method) {
			AsyncResult result = asyncResult as AsyncResult;
			MethodInfo methodInfo = method as MethodInfo;
			if (result == null || methodInfo == null) {
				CultureInfo culture = CultureInfo.InvariantCulture;
				string resource = "The IAsyncResult object supplied to End{0} was not returned from the corresponding Begin{0} method on this class.";
				throw new ArgumentException(string.Format(culture, resource, method.Name), "asyncResult");
			}

			object returnValue = result.EndInvoke(this, methodInfo);

			Exception ex = returnValue as Exception;
			// The shared async state is cleared, so progress events after this carry no user
			// object.
			_asyncState = null;
			if (ex == null) {
				return returnValue;
			}

			FileOperationException foex = ex as FileOperationException;
			if (foex != null) {
				throw foex;
			}
			else {
				throw new FileOperationException("Asynchronous call exception.", ex, FileOperationExceptionStatus.AsyncCallError);
			}
		}

		internal object EndInvokeMethod(IAsyncResult asyncResult, MethodBase method) => EndInvoke(asyncResult, method);

		internal object EndAsyncMethodCore(IAsyncResult asyncResult, MethodBase method) => EndInvoke(asyncResult, method);

		#region Public Synchronous/Asynchronous Methods

		#region GetDirectorySize
		
		/// <summary>
		/// Occurs after a <see cref="BeginGetDirectorySize(string, bool, SearchCondition)"/> call has been completed.
		/// </summary>
		[Description("Occurs after a BeginGetDirectorySize call has been completed.")]
		public event EventHandler<AsyncMethodCompletedEventArgs> GetDirectorySizeCompleted {
			add {
				EventHandler<AsyncMethodCompletedEventArgs> initialValue;
				EventHandler<AsyncMethodCompletedEventArgs> combinedValue;
				// The handler list is swapped lock-free: the combined delegate is retried until no
				// concurrent add or remove got in between. All events in this class use this
				// pattern.
				do {
					initialValue = _getDirectorySizeCompleted;
					combinedValue = (EventHandler<AsyncMethodCompletedEventArgs>) Delegate.Combine(initialValue, value);
				} while (System.Threading.Interlocked.CompareExchange(ref _getDirectorySizeCompleted, combinedValue, initialValue) != initialValue);
			}
			remove {
				EventHandler<AsyncMethodCompletedEventArgs> initialValue;
				EventHandler<AsyncMethodCompletedEventArgs> removedValue;
				do {
					initialValue = _getDirectorySizeCompleted;
					removedValue = (EventHandler<AsyncMethodCompletedEventArgs>) Delegate.Remove(initialValue, value);
				} while (System.Threading.Interlocked.CompareExchange(ref _getDirectorySizeCompleted, removedValue, initialValue) != initialValue);
			}
		}
		
		/// <summary>
		/// Raises the <see cref="GetDirectorySizeCompleted"/> event.
		/// </summary>
		/// <param name="asyncResult">A <see cref="System.IAsyncResult"/> that contains information about the operation.</param>
		protected virtual void OnGetDirectorySizeCompleted(IAsyncResult asyncResult) {
			if (_getDirectorySizeCompleted == null) {
				return;
			}

			// With a synchronizing object, the handler is posted asynchronously, so this call
			// returns before the handler runs.
			if (_synchronizingObject != null) {
				EventHandler<AsyncMethodCompletedEventArgs> handler = _getDirectorySizeCompleted;
				object[] args = new object[] {this, new AsyncMethodCompletedEventArgs(asyncResult)};
				_synchronizingObject.BeginInvoke(handler, args);
			}
			else {
				_getDirectorySizeCompleted(this, new AsyncMethodCompletedEventArgs(asyncResult));
			}
		}
		
		/// <summary>
		/// Begins the operation to get size of all files in a directory.
		/// </summary>
		/// <param name="path">The directory to find the files.</param>
		/// <param name="recursive">If true, the search process will sum up the sizes of all files under the subdirectories.</param>
		/// <param name="searchConditions">A <see cref="SearchCondition"/> object to specify how files and directories should be filtered.</param>
		/// <param name="callback">Delegate that is invoked when the pending asynchronous operation has completed.</param>
		/// <param name="state">An object that contains any additional user-defined data. This object will be passed to the user-defined callback specified on BeginGetDirectorySize method.</param>
		/// <returns>An <see cref="System.IAsyncResult"/> object that can be used to keep track of the asynchronous operation's progress.</returns>
		public IAsyncResult BeginGetDirectorySize(string path, bool recursive, SearchCondition searchConditions, AsyncCallback callback, object state) {
			FileSystemPath.ValidateRemotePathCanBeEmpty(path, "path");
			return InvokeAsync(callback, state, MethodInfoStore.GetDirectorySize, new object[] { path, recursive, searchConditions} );
		}
		
		/// <summary>
		/// Begins the operation to get size of all files in a directory.
		/// </summary>
		/// <param name="path">The directory to find the files.</param>
		/// <param name="recursive">If true, the search process will sum up the sizes of all files under the subdirectories.</param>
		/// <param name="searchConditions">A <see cref="SearchCondition"/> object to specify how files and directories should be filtered.</param>
		/// <param name="state">An object that contains any additional user-defined data. This object will be passed to the user-defined callback specified on BeginGetDirectorySize method.</param>
		/// <returns>An <see cref="System.IAsyncResult"/> object that can be used to keep track of the asynchronous operation's progress.</returns>
		public IAsyncResult BeginGetDirectorySize(string path, bool recursive, SearchCondition searchConditions, object state) {
			return BeginGetDirectorySize(path, recursive, searchConditions, new AsyncCallback(OnGetDirectorySizeCompleted), state);
		}

		/// <summary>
		/// Begins the operation to get size of all files in a directory.
		/// </summary>
		/// <param name="path">The directory to find the files.</param>
		/// <param name="recursive">If true, the search process will sum up the sizes of all files under the subdirectories.</param>
		/// <param name="searchConditions">A <see cref="SearchCondition"/> object to specify how files and directories should be filtered.</param>
		/// <returns>An <see cref="System.IAsyncResult"/> object that can be used to keep track of the asynchronous operation's progress.</returns>
		public IAsyncResult BeginGetDirectorySize(string path, bool recursive, SearchCondition searchConditions) {
			return BeginGetDirectorySize(path, recursive, searchConditions, new AsyncCallback(OnGetDirectorySizeCompleted), null);
		}

		/// <summary>
		/// Gets the total size of all files in the specified directory.
		/// </summary>
		/// <param name="asyncResult">An <see cref="System.IAsyncResult"/> that references the pending asynchronous request.</param>
		/// <returns>The sum of size of all files in the specified directory.</returns>
		public long EndGetDirectorySize(IAsyncResult asyncResult) {
			return (long) EndInvoke(asyncResult, MethodInfoStore.GetDirectorySize);
		}
		
		#endregion

		#region DeleteDirectory
		
		/// <summary>
		/// Occurs after a BeginDeleteDirectory call has been completed.
		/// </summary>
		[Description("Occurs after a BeginDeleteDirectory call has been completed.")]
		public event EventHandler<AsyncMethodCompletedEventArgs> DeleteDirectoryCompleted {
			add {
				EventHandler<AsyncMethodCompletedEventArgs> initialValue;
				EventHandler<AsyncMethodCompletedEventArgs> combinedValue;
				do {
					initialValue = _deleteDirectoryCompleted;
					combinedValue = (EventHandler<AsyncMethodCompletedEventArgs>) Delegate.Combine(initialValue, value);
				} while (System.Threading.Interlocked.CompareExchange(ref _deleteDirectoryCompleted, combinedValue, initialValue) != initialValue);
			}
			remove {
				EventHandler<AsyncMethodCompletedEventArgs> initialValue;
				EventHandler<AsyncMethodCompletedEventArgs> removedValue;
				do {
					initialValue = _deleteDirectoryCompleted;
					removedValue = (EventHandler<AsyncMethodCompletedEventArgs>) Delegate.Remove(initialValue, value);
				} while (System.Threading.Interlocked.CompareExchange(ref _deleteDirectoryCompleted, removedValue, initialValue) != initialValue);
			}
		}
		
		/// <summary>
		/// Raises the <see cref="DeleteDirectoryCompleted"/> event.
		/// </summary>
		/// <param name="asyncResult">A <see cref="System.IAsyncResult"/> that contains information about the operation.</param>
		protected virtual void OnDeleteDirectoryCompleted(IAsyncResult asyncResult) {
			if (_deleteDirectoryCompleted != null) {
				if (_synchronizingObject != null) {
					EventHandler<AsyncMethodCompletedEventArgs> handler = _deleteDirectoryCompleted;
					object[] args = new object[] {this, new AsyncMethodCompletedEventArgs(asyncResult)};
					_synchronizingObject.BeginInvoke(handler, args);
				}
				else {
					_deleteDirectoryCompleted(this, new AsyncMethodCompletedEventArgs(asyncResult));
				}
			}
		}
		
		/// <summary>
		/// Begins the operation to delete a directory and all of its files.
		/// </summary>
        /// <param name="path">The directory to be deleted. On remote file system instances, it will be interpreted as if it is a path on the remote file system, on <see cref="DiskFileSystem"/> instances,
        /// it will be interpreted as a local path.</param>
        /// <param name="recursive">Specifies how subdirectories are processed.</param>
        /// <param name="searchConditions">A <see cref="SearchCondition"/> object to specify how files and directories should be filtered.</param>
        /// <param name="callback">Delegate that is invoked when the pending asynchronous operation has completed.</param>
        /// <param name="state">An object that contains any additional user-defined data. This object will be passed to the user-defined callback specified on BeginDeleteDirectory method.</param>
        /// <returns>An <see cref="System.IAsyncResult"/> object that can be used to keep track of the asynchronous operation's progress.</returns>
        public IAsyncResult BeginDeleteDirectory(string path, RecursionMode recursive, SearchCondition searchConditions, AsyncCallback callback, object state) {
			FileSystemPath.ValidateRemotePath(path, "path");
			return InvokeAsync(callback, state, MethodInfoStore.DeleteDirectoryWithOptions, new object[] { path, recursive, searchConditions} );
		}
		
		/// <summary>
		/// Begins the operation to delete a directory and all of its files.
		/// </summary>
		/// <param name="path">The directory to be deleted. On remote file system instances, it will be interpreted as if it is a path on the remote file system, on <see cref="DiskFileSystem"/> instances,
        /// it will be interpreted as a local path.</param>
        /// <param name="recursive">Specifies how subdirectories are processed.</param>
        /// <param name="searchConditions">A <see cref="SearchCondition"/> object to specify how files and directories should be filtered.</param>
        /// <param name="state">An object that contains any additional user-defined data. This object will be passed to the user-defined callback specified on BeginDeleteDirectory method.</param>
        /// <returns>An <see cref="System.IAsyncResult"/> object that can be used to keep track of the asynchronous operation's progress.</returns>
        public IAsyncResult BeginDeleteDirectory(string path, RecursionMode recursive, SearchCondition searchConditions, object state) {
			return BeginDeleteDirectory(path, recursive, searchConditions, new AsyncCallback(OnDeleteDirectoryCompleted), state);
		}

		/// <summary>
		/// Begins the operation to delete a directory and all of its files.
		/// </summary>
        /// <param name="path">The directory to be deleted. On remote file system instances, it will be interpreted as if it is a path on the remote file system, on <see cref="DiskFileSystem"/> instances,
        /// it will be interpreted as a local path.</param>
        /// <param name="recursive">Specifies how subdirectories are processed.</param>
        /// <param name="searchConditions">A <see cref="SearchCondition"/> object to specify how files and directories should be filtered.</param>
        /// <returns>An <see cref="System.IAsyncResult"/> object that can be used to keep track of the asynchronous operation's progress.</returns>
        public IAsyncResult BeginDeleteDirectory(string path, RecursionMode recursive, SearchCondition searchConditions) {
			return BeginDeleteDirectory(path, recursive, searchConditions, new AsyncCallback(OnDeleteDirectoryCompleted), null);
		}

        /// <summary>
        /// Begins the operation to delete a directory and all of its files.
        /// </summary>
        /// <param name="path">The directory to be deleted. On remote file system instances, it will be interpreted as if it is a path on the remote file system, on <see cref="DiskFileSystem"/> instances,
        /// it will be interpreted as a local path.</param>
        /// <param name="recursive">If true, subdirectories are processed as well.</param>
        /// <param name="callback">Delegate that is invoked when the pending asynchronous operation has completed.</param>
        /// <param name="state">An object that contains any additional user-defined data. This object will be passed to the user-defined callback specified on BeginDeleteDirectory method.</param>
        /// <returns>An <see cref="System.IAsyncResult"/> object that can be used to keep track of the asynchronous operation's progress.</returns>
        public IAsyncResult BeginDeleteDirectory(string path, bool recursive, AsyncCallback callback, object state) {
			FileSystemPath.ValidateRemotePath(path, "path");
			// The boolean form maps true to ProcessFilesInCurrentDirectory and false to None; it
			// never uses a full scan of subdirectories.
			return InvokeAsync(callback, state, MethodInfoStore.DeleteDirectoryWithOptions, new object[] { path, (recursive ? RecursionMode.ProcessFilesInCurrentDirectory : RecursionMode.None), null} );
		}

        /// <summary>
        /// Begins the operation to delete a directory and all of its files.
        /// </summary>
        /// <param name="path">The directory to be deleted. On remote file system instances, it will be interpreted as if it is a path on the remote file system, on <see cref="DiskFileSystem"/> instances,
        /// it will be interpreted as a local path.</param>
        /// <param name="recursive">If true, subdirectories are processed as well.</param>
        /// <param name="state">An object that contains any additional user-defined data. This object will be passed to the user-defined callback specified on BeginDeleteDirectory method.</param>
        /// <returns>An <see cref="System.IAsyncResult"/> object that can be used to keep track of the asynchronous operation's progress.</returns>
        public IAsyncResult BeginDeleteDirectory(string path, bool recursive, object state) {
			return BeginDeleteDirectory(path, recursive, new AsyncCallback(OnDeleteDirectoryCompleted), state);
		}

        /// <summary>
        /// Begins the operation to delete a directory and all of its files.
        /// </summary>
        /// <param name="path">The directory to be deleted. On remote file system instances, it will be interpreted as if it is a path on the remote file system, on <see cref="DiskFileSystem"/> instances,
        /// it will be interpreted as a local path.</param>
        /// <param name="recursive">If true, subdirectories are processed as well.</param>
        /// <returns>An <see cref="System.IAsyncResult"/> object that can be used to keep track of the asynchronous operation's progress.</returns>
        public IAsyncResult BeginDeleteDirectory(string path, bool recursive) {
			return BeginDeleteDirectory(path, recursive, new AsyncCallback(OnDeleteDirectoryCompleted), null);
		}

		/// <summary>
		/// Deletes the specified directory with its all files and subdirectories asynchronously.
		/// </summary>
		/// <param name="remotePath">The target remote directory. This will be interpreted as if it is a remote path on the remote file system.</param>
		/// <param name="callback">Delegate that is invoked when the pending asynchronous operation has completed.</param>
		/// <param name="state">An object that contains any additional user-defined data. This object will be passed to the user-defined callback specified on BeginDeleteDirectory method.</param>
		/// <returns>An <see cref="System.IAsyncResult"/> object that can be used to keep track of the asynchronous operation's progress.</returns>
		public IAsyncResult BeginDeleteDirectory(string remotePath, AsyncCallback callback, object state) {
			FileSystemPath.ValidateRemotePath(remotePath, "remotePath");
			return InvokeAsync(callback, state, MethodInfoStore.DeleteDirectory, new object[] { remotePath} );
		}

        /// <summary>
        /// Begins the operation to delete a directory and all of its files.
        /// </summary>
        /// <param name="remotePath">The target remote directory. This will be interpreted as if it is a remote path on the remote file system.</param>
        /// <param name="state">An object that contains any additional user-defined data. This object will be passed to the user-defined callback specified on BeginDeleteDirectory method.</param>
        /// <returns>An <see cref="System.IAsyncResult"/> object that can be used to keep track of the asynchronous operation's progress.</returns>
        public IAsyncResult BeginDeleteDirectory(string remotePath, object state) {
			return BeginDeleteDirectory(remotePath, new AsyncCallback(OnDeleteDirectoryCompleted), state);
		}

        /// <summary>
        /// Begins the operation to delete a directory and all of its files.
        /// </summary>
        /// <param name="remotePath">The target remote directory. This will be interpreted as if it is a remote path on the remote file system.</param>
        /// <returns>An <see cref="System.IAsyncResult"/> object that can be used to keep track of the asynchronous operation's progress.</returns>
        public IAsyncResult BeginDeleteDirectory(string remotePath) {
			return BeginDeleteDirectory(remotePath, new AsyncCallback(OnDeleteDirectoryCompleted), null);
		}

		/// <summary>
		/// Waits for the pending asynchronous directory delete operation to complete.
		/// </summary>
		/// <param name="asyncResult">An <see cref="System.IAsyncResult"/> that references the pending asynchronous request.</param>
		public void EndDeleteDirectory(IAsyncResult asyncResult) {
			// BeginDeleteDirectory(remotePath, ...) starts the single-directory delete; the others
			// start the delete with options, so the method Begin used is the one checked.
			AsyncResult result = asyncResult as AsyncResult;
			EndInvoke(asyncResult, (result != null && result.Method == MethodInfoStore.DeleteDirectory) ? MethodInfoStore.DeleteDirectory : MethodInfoStore.DeleteDirectoryWithOptions);
		}

		#endregion

		#region Loop and Directory Helpers

		/// <summary>
		/// Loops nest. Only the outermost one resets LastTransferStatistics, and each call sets the
		/// state to Running, which clears an earlier cancel.
		/// </summary>
		internal virtual void BeginLoop(BeginLoopType loopType) {
			if (_loopDepth == 0) {
				_lastTransferStatistics = new FileSystemTransferStatistics();
			}
			_loopState = LoopState.Running;
			_loopDepth++;
		}

		/// <summary>
		/// The state returns to None only when the outermost loop ends. Extra EndLoop calls at
		/// depth zero are ignored.
		/// </summary>
		internal virtual void EndLoop() {
			if (_loopDepth > 0) {
				_loopDepth--;
				if (_loopDepth == 0) {
					_loopState = LoopState.None;
				}
			}
		}

		internal bool IsInLoop() {
			return _loopDepth > 0;
		}

		internal bool IsBulking() => IsInLoop();

		/// <summary>
		/// Creates each missing prefix of path in turn. For example, "a/b/c" checks and creates
		/// "a", then "a/b", then "a/b/c". Errors on each level are swallowed, so a level that
		/// cannot be created does not stop the next attempt.
		/// </summary>
		internal virtual void CreateDirectoryTree(string path) {
			string[] parts = path.Split(DirectorySeparators);
			System.Text.StringBuilder builder = new System.Text.StringBuilder();
			string currentPath;
			foreach (string part in parts) {
				builder.Append(part);
				// Empty segments, from a leading or doubled separator, are not checked but still
				// add a separator, so a rooted path keeps its root.
				if (part.Length > 0) {
					currentPath = builder.ToString();
					try {
						if (!DirectoryExists(currentPath)) {
							CreateDirectory(currentPath);
						}
					}
					catch {
					}
				}
				builder.Append(DirectorySeparators[0]);
			}
		}

		internal void CheckForCancelation() {
			if (IsCancelling()) {
				throw new FileOperationException("The operation was cancelled.", FileOperationExceptionStatus.OperationCancelled);
			}
		}

		public void DeleteDirectory(string path, bool recursive) {
			DeleteDirectory(path, (recursive ? RecursionMode.ProcessFilesInCurrentDirectory : RecursionMode.None), true, null);
		}

		public void DeleteDirectory(string path, RecursionMode recursive, SearchCondition searchCondition) {
			DeleteDirectory(path, recursive, true, searchCondition);
		}

		public void DeleteDirectory(string path, bool recursive, string searchPattern) {
			DeleteDirectory(path, (recursive ? RecursionMode.ProcessFilesInCurrentDirectory : RecursionMode.None), true, (searchPattern != null ? new NameSearchCondition(searchPattern) : null));
		}

		public virtual void DeleteDirectory(string path, RecursionMode recursive, bool deleteEmptyDirectory, SearchCondition searchCondition) {
			DeleteDirectoryInternal(path, recursive, deleteEmptyDirectory, searchCondition, false);
		}

		/// <summary>
		/// Resolves a relative path against the current directory and wraps the recursive delete in
		/// a loop, so Cancel works. On failure it restores the caller's directory, best effort,
		/// before rethrowing.
		/// </summary>
		protected virtual void DeleteDirectoryInternal(string path, RecursionMode recursive, bool deleteEmptyDirectory, SearchCondition searchCondition, bool raiseSyncEvents) {
			ValidatePathCanBeEmpty(path, "path");
			string curDir = null;
			if (ChangeDirectoryBeforeFileOperation || ChangeDirectoryBeforeListing) {
				curDir = GetCurrentDirectory();
			}
			if (!IsPathRooted(path)) {
				if (curDir == null) {
					curDir = GetCurrentDirectory();
				}
				path = CombinePath(curDir, path);
			}

			BeginLoop(BeginLoopType.Delete);
			try {
				DeleteDirectoryRecursive(curDir, path, recursive, deleteEmptyDirectory, searchCondition, raiseSyncEvents);
			}
			catch {
				if (ChangeDirectoryBeforeFileOperation || ChangeDirectoryBeforeListing) {
					try {
						SetCurrentDirectory(curDir);
					}
					catch {
					}
				}
				throw;
			}
			finally {
				EndLoop();
			}
		}

		/// <summary>
		/// Deletes the contents of path and, when everything was deleted, the directory itself. It
		/// returns true only if the directory was removed. On return it restores originalDirectory
		/// as current, unless the final change already left it there.
		/// </summary>
		private bool DeleteDirectoryRecursive(string originalDirectory, string path, RecursionMode recursive, bool deleteEmptyDirectory, SearchCondition searchCondition, bool raiseSyncEvents) {
			bool directoryRestored = false;
			int deletedCount = 0;
			IFileInfoCollection items;
			if (ChangeDirectoryBeforeListing || ChangeDirectoryBeforeFileOperation) {
				SetCurrentDirectory(path);
				items = ListDirectory(searchCondition, recursive == RecursionMode.ScanAllSubDirectories);
			}
			else {
				items = ListDirectory(path, searchCondition, recursive == RecursionMode.ScanAllSubDirectories);
			}

			string itemPath;
			FileSystemProgressEventArgs args;
			foreach (IFileInfo item in items) {
				CheckForCancelation();
				itemPath = CombinePath(path, item.Name);
				if (item.IsDirectory) {
					// A subdirectory is entered only when recursion is on and the sync handlers
					// did not veto it. It counts as deleted only if the recursive call removed it.
					if (recursive != RecursionMode.None && (!raiseSyncEvents || !RaiseSyncApplyingChange(SyncChangeType.Delete, null, this, null, item))) {
						if (DeleteDirectoryRecursive(path, itemPath, recursive, deleteEmptyDirectory, searchCondition, raiseSyncEvents)) {
							deletedCount++;
						}
						if (raiseSyncEvents) {
							RaiseSyncAppliedChange(SyncChangeType.Delete, null, this, null, item);
						}
					}
				}
				else if (!raiseSyncEvents || !RaiseSyncApplyingChange(SyncChangeType.Delete, null, this, null, item)) {
					// Each file gets a DeletingFile progress event first. Handlers may skip the
					// file or redirect it to another path.
					args = new FileSystemProgressEventArgs(_asyncState, TransferState.DeletingFile, 0, 0, this, itemPath, item, null, null, null, null, 0, 0, 0, null, false);
					OnProgress(args);
					if (!args.Skip) {
						if (args.SourcePathChanged) {
							item.UpdateFullName(args.SourcePath);
						}

						bool skipped = false;
						// The delete repeats while the confirm handler answers Retry. Skip leaves
						// the file in place, and Cancel, the default when no handler changes it,
						// throws.
						while (true) {
							try {
								if (ChangeDirectoryBeforeFileOperation || ChangeDirectoryBeforeListing) {
									DeleteFile(item.Name);
								}
								else {
									DeleteFile(item);
								}
								break;
							}
							catch (Exception ex) {
								XTrace.WriteLine(null, this, TraceEventType.Verbose, 0, string.Format("Error while delete file '{0}': {1}", item.FullName, ex.Message), "FileSystem");

								string msg = string.Format("Unable to delete file '{0}'.", item.FullName);
								TransferConfirmEventArgs confirmEventArgs = new TransferConfirmEventArgs(msg, this, item, null, null, TransferConfirmNextActions.Cancel, (TransferConfirmNextActions.Retry | TransferConfirmNextActions.Skip | TransferConfirmNextActions.Cancel), ex, TransferConfirmReason.CannotDeleteFile);
								OnTransferConfirm(this, confirmEventArgs);
								if (confirmEventArgs.NextAction == TransferConfirmNextActions.Retry) {
									continue;
								}
								if (confirmEventArgs.NextAction == TransferConfirmNextActions.Cancel) {
									throw new FileOperationException(msg, ex, FileOperationExceptionStatus.CannotDeleteFile);
								}
								skipped = true;
								break;
							}
						}
						if (skipped) {
							continue;
						}

						deletedCount++;
						if (raiseSyncEvents) {
							RaiseSyncAppliedChange(SyncChangeType.Delete, null, this, null, item);
						}
					}
				}
			}

			// The directory is deleted only when every listed entry was deleted. UnfilteredCount
			// includes entries hidden by the search condition, so a filtered delete never removes
			// a directory that still holds unmatched files.
			bool deleted = deletedCount == items.UnfilteredCount;
			if (deleted && deleteEmptyDirectory) {
				while (true) {
					args = new FileSystemProgressEventArgs(_asyncState, TransferState.DeletingDirectory, 0, 0, this, path, null, null, null, null, null, 0, 0, 0, null, false);
					OnProgress(args);
					if (args.Skip) {
						deleted = false;
						break;
					}
					if (args.SourcePathChanged) {
						path = args.SourcePath;
					}
					try {
						if (ChangeDirectoryBeforeFileOperation || ChangeDirectoryBeforeListing) {
							string parentPath = GetDirectoryName(path);
							SetCurrentDirectory(parentPath);
							// If the parent equals the caller's directory, no restore is needed
							// afterwards.
							directoryRestored = parentPath == originalDirectory;
							DeleteDirectory(GetFileName(path));
						}
						else {
							DeleteDirectory(path);
						}
					}
					catch (Exception ex) {
						XTrace.WriteLine(null, this, TraceEventType.Verbose, 0, string.Format("Error while delete directory '{0}': {1}", path, ex.Message), "FileSystem");

						string msg = string.Format("Unable to delete empty directory '{0}'.", path);
						TransferConfirmEventArgs confirmEventArgs = new TransferConfirmEventArgs(msg, this, CreateFileInfo(path, FileAttributes.Directory, 0, DefaultFileDateTime), null, null, TransferConfirmNextActions.Cancel, (TransferConfirmNextActions.Retry | TransferConfirmNextActions.Skip | TransferConfirmNextActions.Cancel), ex, TransferConfirmReason.CannotDeleteEmptyDirectory);
						OnTransferConfirm(this, confirmEventArgs);
						if (confirmEventArgs.NextAction == TransferConfirmNextActions.Retry) {
							continue;
						}
						if (confirmEventArgs.NextAction == TransferConfirmNextActions.Cancel) {
							throw new FileOperationException(msg, ex, FileOperationExceptionStatus.CannotDeleteDirectory);
						}
						deleted = false;
					}
					break;
				}
			}

			// originalDirectory is null when the caller did not capture one, so nothing is
			// restored then.
			if (!directoryRestored && originalDirectory != null) {
				if (ChangeDirectoryBeforeFileOperation || ChangeDirectoryBeforeListing) {
					SetCurrentDirectory(originalDirectory);
				}
			}
			return deleted;
		}

		protected virtual void CreateDirectory(IFileInfo sourceDirectory, string path) {
			CreateDirectory(path);
		}

		public long GetDirectorySize(string directoryPath) {
			return GetDirectorySize(directoryPath, true, (SearchCondition) null);
		}

		public virtual long GetDirectorySize(string directoryPath, bool recursive) {
			return GetDirectorySize(directoryPath, recursive, (SearchCondition) null);
		}

		public virtual long GetDirectorySize(string directoryPath, bool recursive, string searchPattern) {
			return GetDirectorySize(directoryPath, recursive, (searchPattern != null ? new NameSearchCondition(searchPattern) : null));
		}

		public virtual long GetDirectorySize(string directoryPath, bool recursive, SearchCondition searchConditions) {
			ValidatePathCanBeEmpty(directoryPath, "directoryPath");
			string curDir = null;
			if (ChangeDirectoryBeforeFileOperation || ChangeDirectoryBeforeListing) {
				curDir = GetCurrentDirectory();
			}
			if (!IsPathRooted(directoryPath)) {
				if (curDir == null) {
					curDir = GetCurrentDirectory();
				}
				directoryPath = CombinePath(curDir, directoryPath);
			}

			BeginLoop(BeginLoopType.CalculateSize);
			try {
				return CalculateDirectorySize(directoryPath, recursive, searchConditions);
			}
			finally {
				// The directory is restored only in change-before-listing mode, the only mode in
				// which CalculateDirectorySize changes it.
				if (ChangeDirectoryBeforeListing) {
					SetCurrentDirectory(curDir);
				}
				EndLoop();
			}
		}

		/// <summary>
		/// Adds up file lengths in directoryPath, descending into subdirectories when recursive is
		/// set. In change-directory mode this leaves the current directory at the last one listed;
		/// the caller restores it.
		/// </summary>
		private long CalculateDirectorySize(string directoryPath, bool recursive, SearchCondition searchConditions) {
			IFileInfoCollection items;
			if (ChangeDirectoryBeforeListing) {
				SetCurrentDirectory(directoryPath);
				items = ListDirectory(searchConditions, recursive);
			}
			else {
				items = ListDirectory(directoryPath, searchConditions, recursive);
			}

			long size = 0;
			string itemPath;
			foreach (IFileInfo item in items) {
				CheckForCancelation();
				itemPath = CombinePath(directoryPath, item.Name);
				if (item.IsFile) {
					size += item.Length;
				}
				else if (recursive && item.IsDirectory) {
					size += CalculateDirectorySize(itemPath, true, searchConditions);
				}
			}
			return size;
		}

		/// <summary>
		/// True when any entry in directoryPath matches the condition. In change-directory mode the
		/// current directory is always restored, even if listing throws.
		/// </summary>
		public virtual bool FileExists(string directoryPath, SearchCondition searchCondition) {
			if (ChangeDirectoryBeforeListing) {
				string curDir = GetCurrentDirectory();
				try {
					SetCurrentDirectory(directoryPath);
					return ListDirectory(searchCondition).Count > 0;
				}
				finally {
					SetCurrentDirectory(curDir);
				}
			}

			IFileInfoCollection items = ListDirectory(directoryPath, searchCondition);
			return items.Count > 0;
		}

		#endregion

		#region Copy Methods

		public virtual long TransferDataFromFileToStream(IFileInfo sourceFile, IFileSystem destinationFileSystem, IFileInfo destFile, Stream destinationStream) {
			return TransferDataFromFileToStream(sourceFile, destinationFileSystem, destFile, destinationStream, false, 0);
		}

		public long TransferDataFromStreamToFile(Stream source, string destinationFilePath) {
			IFileInfo destinationFile = CreateFileInfo(destinationFilePath, FileAttributes.Normal, 0, DefaultFileDateTime);
			return TransferDataFromStreamToFile(null, null, source, destinationFile);
		}

		public virtual void DeleteFile(IFileInfo fileInfo) {
			DeleteFile(fileInfo.FullName);
		}

		public virtual long CopyTo(IFileInfo sourceFile, FileSystem destinationFileSystem, string destinationFileName) {
			IFileInfo destinationFile = destinationFileSystem.CreateFileInfo(destinationFileName, FileAttributes.Normal, 0, DefaultFileDateTime);
			return CopyTo(sourceFile, destinationFileSystem, destinationFile);
		}

		public virtual long CopyTo(string sourceFilePath, long sourceFileSize, FileSystem destinationFileSystem, IFileInfo destinationFile) {
			IFileInfo sourceFile = CreateFileInfo(sourceFilePath, FileAttributes.Normal, sourceFileSize, DefaultFileDateTime);
			return CopyTo(sourceFile, destinationFileSystem, destinationFile);
		}

		public virtual long CopyTo(string sourceFilePath, long sourceFileSize, FileSystem destinationFileSystem, string destinationFilePath) {
			IFileInfo sourceFile = CreateFileInfo(sourceFilePath, FileAttributes.Normal, sourceFileSize, DefaultFileDateTime);
			IFileInfo destinationFile = destinationFileSystem.CreateFileInfo(destinationFilePath, FileAttributes.Normal, 0, DefaultFileDateTime);
			return CopyTo(sourceFile, destinationFileSystem, destinationFile);
		}

		public virtual long CopyTo(IFileInfo sourceFile, string sourceFilePath, long sourceFileSize, FileSystem destinationFileSystem, string destinationFilePath) {
			if (sourceFile == null) {
				sourceFile = CreateFileInfo(sourceFilePath, FileAttributes.Normal, sourceFileSize, DefaultFileDateTime);
			}
			IFileInfo destinationFile = destinationFileSystem.CreateFileInfo(destinationFilePath, FileAttributes.Normal, 0, DefaultFileDateTime);
			return CopyTo(sourceFile, destinationFileSystem, destinationFile);
		}

		public virtual long CopyTo(IFileInfo sourceFile, string sourceFilePath, long sourceFileSize, FileSystem destinationFileSystem, string destinationFilePath, long sourceOffset, long destinationOffset) {
			if (sourceFile == null) {
				sourceFile = CreateFileInfo(sourceFilePath, FileAttributes.Normal, sourceFileSize, DefaultFileDateTime);
			}
			IFileInfo destinationFile = destinationFileSystem.CreateFileInfo(destinationFilePath, FileAttributes.Normal, 0, DefaultFileDateTime);
			return CopyTo(sourceFile, destinationFileSystem, destinationFile, sourceOffset, destinationOffset);
		}

		public virtual long CopyTo(string sourceFilePath, FileSystem destinationFileSystem, string destinationFilePath) {
			IFileInfo sourceFile = CreateFileInfo(sourceFilePath, FileAttributes.Normal, 0, DefaultFileDateTime);
			IFileInfo destinationFile = destinationFileSystem.CreateFileInfo(destinationFilePath, FileAttributes.Normal, 0, DefaultFileDateTime);
			return CopyTo(sourceFile, destinationFileSystem, destinationFile);
		}

		public virtual long CopyTo(IFileInfo sourceFile, FileSystem destinationFileSystem, IFileInfo destinationFile) {
			return CopyTo(sourceFile, destinationFileSystem, destinationFile, 0, 0);
		}

		/// <summary>
		/// Copies one file between two file systems, preferring a direct stream. The destination's
		/// write stream is tried first, then this source's read stream. A TargetFirst capability is
		/// accepted only on the second pass. If neither fits, the whole file is buffered in memory.
		/// It returns the bytes copied, or -1 when a progress handler skipped the file.
		/// </summary>
		public virtual long CopyTo(IFileInfo sourceFile, FileSystem destinationFileSystem, IFileInfo destinationFile, long sourceOffset, long destinationOffset) {
			int attempt = 0;
			// The download-start event goes to the source's handlers and the upload-start event to
			// the destination's. Either may skip the file or redirect either path.
			FileSystemProgressEventArgs args = new FileSystemProgressEventArgs(_asyncState, TransferState.StartDownloadFile, 0, 0, this, sourceFile.FullName, sourceFile, destinationFileSystem, destinationFile.FullName, destinationFile, null, 0, 0, sourceFile.Length - sourceOffset, null, false);
			OnProgress(args);
			if (args.Skip) {
				return -1;
			}
			if (args.SourcePathChanged) {
				sourceFile.UpdateFullName(args.SourcePath);
			}
			if (args.DestinationPathChanged) {
				destinationFile.UpdateFullName(args.DestinationPath);
			}

			args = new FileSystemProgressEventArgs(_asyncState, TransferState.StartUploadFile, 0, 0, this, sourceFile.FullName, sourceFile, destinationFileSystem, destinationFile.FullName, destinationFile, null, 0, 0, sourceFile.Length - sourceOffset, null, false);
			destinationFileSystem.OnProgress(args);
			if (args.Skip) {
				return -1;
			}
			if (args.SourcePathChanged) {
				sourceFile.UpdateFullName(args.SourcePath);
			}
			if (args.DestinationPathChanged) {
				destinationFile.UpdateFullName(args.DestinationPath);
			}

			long copiedBytes = 0;
			bool transferred = false;
			do {
				// The first pass, with attempt 0, accepts only streams that are available right
				// away. The second pass, with attempt 1, also accepts TargetFirst ones.
				if (destinationFileSystem.CanGetWriteStream == CanGetStreamResult.Yes || (destinationFileSystem.CanGetWriteStream == CanGetStreamResult.TargetFirst && attempt == 1)) {
					Stream destinationStream = destinationFileSystem.GetWriteStream(destinationFile.FullName, destinationOffset);
					try {
						copiedBytes = TransferDataFromFileToStream(sourceFile, destinationFileSystem, destinationFile, destinationStream, false, sourceOffset);
						// A destination that waits for data to make its file makes it now, for an empty source too.
						destinationStream.Flush();
					}
					finally {
						destinationStream.Close();
					}
					transferred = true;
					break;
				}

				if (CanGetReadStream == CanGetStreamResult.Yes || (CanGetReadStream == CanGetStreamResult.TargetFirst && attempt == 1)) {
					// When both sides allow it and no offsets are used, the destination reads the
					// disk file itself, and no stream is passed.
					if ((sourceFile.FileSystem.Features & FileSystemFeatures.DiskFileSystemCompatible) != 0 && (destinationFileSystem.Features & FileSystemFeatures.DirectFileCopyFromDiskFileSystem) != 0 && sourceOffset <= 0 && destinationOffset <= 0) {
						copiedBytes = destinationFileSystem.TransferDataFromStreamToFile(this, sourceFile, null, sourceOffset, destinationFile, destinationOffset, -1);
					}
					else {
						Stream sourceStream = GetReadStream(sourceFile.FullName, sourceOffset);
						try {
							// The length to send is the stream length minus the offset. For
							// example, a 1000-byte stream opened at offset 400 sends 600 bytes.
							copiedBytes = destinationFileSystem.TransferDataFromStreamToFile(this, sourceFile, sourceStream, sourceOffset, destinationFile, destinationOffset, sourceStream.Length - sourceOffset);
						}
						finally {
							sourceStream.Close();
						}
					}
					transferred = true;
					break;
				}

				attempt++;
			} while (attempt == 1);

			if (!transferred) {
				// Fallback: the whole source file is read into memory before it is written, so
				// memory use grows with file size.
				MemoryStream memoryStream = new MemoryStream();
				try {
					TransferDataFromFileToStream(sourceFile, destinationFileSystem, destinationFile, memoryStream, false, sourceOffset);
					memoryStream.Seek(0, SeekOrigin.Begin);
					copiedBytes = destinationFileSystem.TransferDataFromStreamToFile(this, sourceFile, memoryStream, 0, destinationFile, destinationOffset, memoryStream.Length);
				}
				finally {
					memoryStream.Close();
				}
			}

			args = new FileSystemProgressEventArgs(_asyncState, TransferState.FileDownloaded, copiedBytes, 0, this, sourceFile.FullName, sourceFile, destinationFileSystem, destinationFile.FullName, destinationFile, null, sourceOffset, destinationOffset, sourceFile.Length - sourceOffset, null, false);
			OnProgress(args);
			args = new FileSystemProgressEventArgs(_asyncState, TransferState.FileUploaded, copiedBytes, 0, this, sourceFile.FullName, sourceFile, destinationFileSystem, destinationFile.FullName, destinationFile, null, sourceOffset, destinationOffset, sourceFile.Length - sourceOffset, null, false);
			destinationFileSystem.OnProgress(args);
			return copiedBytes;
		}

		public virtual long CopyFrom(FileSystem sourceFileSystem, string sourceFilePath, string destinationFilePath) {
			IFileInfo sourceFile = CreateFileInfo(sourceFilePath, FileAttributes.Normal, 0, DefaultFileDateTime);
			IFileInfo destinationFile = CreateFileInfo(destinationFilePath, FileAttributes.Normal, 0, DefaultFileDateTime);
			return CopyFrom(sourceFileSystem, sourceFile, destinationFile);
		}

		public virtual long CopyFrom(FileSystem sourceFileSystem, string sourceFilePath, long sourceFileSize, IFileInfo destinationFile) {
			IFileInfo sourceFile = CreateFileInfo(sourceFilePath, FileAttributes.Normal, 0, DefaultFileDateTime);
			return CopyFrom(sourceFileSystem, sourceFile, destinationFile);
		}

		/// <summary>
		/// The mirror of CopyTo, driven from the destination side. The source's read stream is
		/// tried first, then this file system's write stream, then a memory buffer. It returns -1
		/// when a handler skipped the file.
		/// </summary>
		public virtual long CopyFrom(FileSystem sourceFileSystem, IFileInfo sourceFile, IFileInfo destinationFile) {
			int attempt = 0;
			FileSystemProgressEventArgs args = new FileSystemProgressEventArgs(_asyncState, TransferState.StartUploadFile, 0, 0, sourceFileSystem, sourceFile.FullName, sourceFile, this, destinationFile.FullName, destinationFile, null, 0, 0, sourceFile.Length, null, false);
			OnProgress(args);
			if (args.Skip) {
				return -1;
			}
			if (args.SourcePathChanged) {
				sourceFile.UpdateFullName(args.SourcePath);
			}
			if (args.DestinationPathChanged) {
				destinationFile.UpdateFullName(args.DestinationPath);
			}

			args = new FileSystemProgressEventArgs(_asyncState, TransferState.StartDownloadFile, 0, 0, sourceFileSystem, sourceFile.FullName, sourceFile, this, destinationFile.FullName, destinationFile, null, 0, 0, sourceFile.Length, null, false);
			sourceFileSystem.OnProgress(args);
			if (args.Skip) {
				return -1;
			}
			if (args.SourcePathChanged) {
				sourceFile.UpdateFullName(args.SourcePath);
			}
			if (args.DestinationPathChanged) {
				destinationFile.UpdateFullName(args.DestinationPath);
			}

			long copiedBytes = 0;
			bool transferred = false;
			do {
				if (sourceFileSystem.CanGetReadStream == CanGetStreamResult.Yes || (sourceFileSystem.CanGetReadStream == CanGetStreamResult.TargetFirst && attempt == 1)) {
					Stream sourceStream = sourceFileSystem.GetReadStream(sourceFile.FullName, 0);
					try {
						copiedBytes = TransferDataFromStreamToFile(sourceFileSystem, sourceFile, sourceStream, destinationFile);
					}
					finally {
						sourceStream.Close();
					}
					transferred = true;
					break;
				}

				if (CanGetWriteStream == CanGetStreamResult.Yes || (CanGetWriteStream == CanGetStreamResult.TargetFirst && attempt == 1)) {
					Stream destinationStream = GetWriteStream(destinationFile.FullName, 0);
					try {
						copiedBytes = sourceFileSystem.TransferDataFromFileToStream(sourceFile, this, destinationFile, destinationStream, false, 0);
					}
					finally {
						destinationStream.Close();
					}
					transferred = true;
					break;
				}

				attempt++;
			} while (attempt == 1);

			if (!transferred) {
				MemoryStream memoryStream = new MemoryStream();
				try {
					sourceFileSystem.TransferDataFromFileToStream(sourceFile, this, destinationFile, memoryStream, false, 0);
					memoryStream.Seek(0, SeekOrigin.Begin);
					copiedBytes = TransferDataFromStreamToFile(sourceFileSystem, sourceFile, memoryStream, destinationFile);
				}
				finally {
					memoryStream.Close();
				}
			}

			args = new FileSystemProgressEventArgs(_asyncState, TransferState.FileUploaded, copiedBytes, 0, sourceFileSystem, sourceFile.FullName, sourceFile, this, destinationFile.FullName, destinationFile, null, 0, 0, sourceFile.Length, null, false);
			OnProgress(args);
			args = new FileSystemProgressEventArgs(_asyncState, TransferState.FileDownloaded, copiedBytes, 0, sourceFileSystem, sourceFile.FullName, sourceFile, this, destinationFile.FullName, destinationFile, null, 0, 0, sourceFile.Length, null, false);
			sourceFileSystem.OnProgress(args);
			return copiedBytes;
		}

		/// <summary>
		/// Copies the handlers, statistics and async state to a cloned instance.
		/// LastTransferStatistics is shared by reference, not copied.
		/// </summary>
		internal virtual void CopySettingsTo(FileSystem target) {
			target._progress = _progress;
			target._threadCompleted = _threadCompleted;
			target._threadsCompleted = _threadsCompleted;
			target._transferConfirm = _transferConfirm;
			target.LastTransferStatistics = LastTransferStatistics;
			target._asyncState = _asyncState;
		}

		#endregion

		#region TransferConfirm, Progress and Cancellation

		/// <summary>
		/// Occurs when the file system has detected an issue while transferring files such as file already exists, symlink detected or an transfer error encountered.
		/// </summary>
		[Description("Occurs when the file system has detected an issue while transferring files such as file already exists, symlink detected or an transfer error encountered.")]
		public event TransferConfirmEventHandler TransferConfirm {
			add {
				TransferConfirmEventHandler initialValue;
				TransferConfirmEventHandler combinedValue;
				do {
					initialValue = _transferConfirm;
					combinedValue = (TransferConfirmEventHandler) Delegate.Combine(initialValue, value);
				} while (System.Threading.Interlocked.CompareExchange(ref _transferConfirm, combinedValue, initialValue) != initialValue);
			}
			remove {
				TransferConfirmEventHandler initialValue;
				TransferConfirmEventHandler removedValue;
				do {
					initialValue = _transferConfirm;
					removedValue = (TransferConfirmEventHandler) Delegate.Remove(initialValue, value);
				} while (System.Threading.Interlocked.CompareExchange(ref _transferConfirm, removedValue, initialValue) != initialValue);
			}
		}

		/// <summary>
		/// Raises the <see cref="TransferConfirm"/> event.
		/// </summary>
		protected virtual void OnTransferConfirm(object sender, TransferConfirmEventArgs e) {
			if (_transferConfirm != null) {
				_transferConfirm(this, e);
			}
		}

		/// <summary>
		/// Cancels the running operation.
		/// </summary>
		public virtual void Cancel() {
			// Cancel takes effect only inside a running loop. Outside one it does nothing, so it
			// never poisons a later operation.
			if (_loopState == LoopState.Running) {
				_loopState = LoopState.Cancelling;
			}
			RequestAbort();
		}

		/// <summary>
		/// Called by Cancel; a file system that can abort a running data transfer overrides it.
		/// </summary>
		internal virtual void RequestAbort() {
		}

		/// <summary>
		/// Determines whether the running operation is being cancelled.
		/// </summary>
		public virtual bool IsCancelling() {
			return _loopState == LoopState.Cancelling;
		}

		internal bool CancellationRequested() {
			return _loopState == LoopState.Cancelling;
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int UniqueId {
			get { return _uniqueId; }
			internal set { _uniqueId = value; }
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual int ThreadId {
			get { return _threadId; }
			internal set { _threadId = value; }
		}

		/// <summary>
		/// Occurs when a block of data is transferred or a file operation is being or has been executed.
		/// </summary>
		[Description("Occurs when a block of data is transferred or a file operation is being or has been executed.")]
		public event FileSystemProgressEventHandler Progress {
			add {
				FileSystemProgressEventHandler initialValue;
				FileSystemProgressEventHandler combinedValue;
				do {
					initialValue = _progress;
					combinedValue = (FileSystemProgressEventHandler) Delegate.Combine(initialValue, value);
				} while (System.Threading.Interlocked.CompareExchange(ref _progress, combinedValue, initialValue) != initialValue);
			}
			remove {
				FileSystemProgressEventHandler initialValue;
				FileSystemProgressEventHandler removedValue;
				do {
					initialValue = _progress;
					removedValue = (FileSystemProgressEventHandler) Delegate.Remove(initialValue, value);
				} while (System.Threading.Interlocked.CompareExchange(ref _progress, removedValue, initialValue) != initialValue);
			}
		}

		/// <summary>
		/// Raises the <see cref="Progress"/> event.
		/// </summary>
		protected internal virtual void OnProgress(FileSystemProgressEventArgs e) {
			if (_progress != null) {
				_progress(this, e);
			}

			// When a file start event is not skipped, the per-file progress counters on both file
			// systems are reset to this tick with zero bytes.
			if (e.State == TransferState.StartDownloadFile || e.State == TransferState.StartUploadFile || e.State == TransferState.StartComparingFile) {
				if (!e.Skip) {
					int tickCount = Environment.TickCount;
					if (e.SourceFileSystem != null) {
						e.SourceFileSystem.SetTransferProgress(e.UserObject, tickCount, 0, 0);
					}
					if (e.DestinationFileSystem != null) {
						e.DestinationFileSystem.SetTransferProgress(e.UserObject, tickCount, 0, 0);
					}
				}
			}
		}

		internal virtual bool HasProgressHandlers {
			get { return _progress != null; }
		}

		internal virtual void SetTransferProgress(object userObject, int tickCount, long bytesTransferred, long lastBytesTransferred) {
			_progressTickCount = tickCount;
			_progressBytes = bytesTransferred;
			_progressLastBytes = lastBytesTransferred;
		}

		internal virtual void GetTransferProgress(object userObject, out int tickCount, out long bytesTransferred, out long lastBytesTransferred) {
			tickCount = _progressTickCount;
			bytesTransferred = _progressBytes;
			lastBytesTransferred = _progressLastBytes;
		}

		// The progress arguments keep their speed sample here: the tick, the bytes per second and
		// the bytes transferred, in the three slots above.
		internal void BytesPerSecondInfo(object userObject, out int tickCount, out long bytesPerSecond, out long bytesTransferred) => GetTransferProgress(userObject, out tickCount, out bytesPerSecond, out bytesTransferred);

		internal void UpdateBytesPerSecondInfo(object userObject, int tickCount, long bytesPerSecond, long bytesTransferred) => SetTransferProgress(userObject, tickCount, bytesPerSecond, bytesTransferred);

		public static int BytesPerSecondUpdateInterval {
			get { return _bytesPerSecondUpdateInterval; }
			set { _bytesPerSecondUpdateInterval = value; }
		}

		internal static string ValidateMethods() {
			return MethodsValidator.Validate(typeof(MethodInfoStore));
		}

		#endregion

		#region CreateDirectory

		/// <summary>
		/// Occurs after a BeginCreateDirectory call has been completed.
		/// </summary>
		[Description("Occurs after a BeginCreateDirectory call has been completed.")]
		public event EventHandler<AsyncMethodCompletedEventArgs> CreateDirectoryCompleted {
			add {
				EventHandler<AsyncMethodCompletedEventArgs> initialValue;
				EventHandler<AsyncMethodCompletedEventArgs> combinedValue;
				do {
					initialValue = _createDirectoryCompleted;
					combinedValue = (EventHandler<AsyncMethodCompletedEventArgs>) Delegate.Combine(initialValue, value);
				} while (System.Threading.Interlocked.CompareExchange(ref _createDirectoryCompleted, combinedValue, initialValue) != initialValue);
			}
			remove {
				EventHandler<AsyncMethodCompletedEventArgs> initialValue;
				EventHandler<AsyncMethodCompletedEventArgs> removedValue;
				do {
					initialValue = _createDirectoryCompleted;
					removedValue = (EventHandler<AsyncMethodCompletedEventArgs>) Delegate.Remove(initialValue, value);
				} while (System.Threading.Interlocked.CompareExchange(ref _createDirectoryCompleted, removedValue, initialValue) != initialValue);
			}
		}

		private EventHandler<AsyncMethodCompletedEventArgs> _createDirectoryCompleted;

		/// <summary>
		/// Raises the <see cref="CreateDirectoryCompleted"/> event.
		/// </summary>
		/// <param name="asyncResult">A <see cref="System.IAsyncResult"/> that contains information about the operation.</param>
		protected virtual void OnCreateDirectoryCompleted(IAsyncResult asyncResult) {
			if (_createDirectoryCompleted != null) {
				if (_synchronizingObject != null) {
					EventHandler<AsyncMethodCompletedEventArgs> handler = _createDirectoryCompleted;
					object[] args = new object[] {this, new AsyncMethodCompletedEventArgs(asyncResult)};
					_synchronizingObject.BeginInvoke(handler, args);
				}
				else {
					_createDirectoryCompleted(this, new AsyncMethodCompletedEventArgs(asyncResult));
				}
			}
		}

		/// <summary>
		/// Begins the operation to create a directory.
		/// </summary>
		/// <param name="remotePath">The directory to create. This will be interpreted as if it is a path on the remote file system.</param>
		/// <param name="callback">Delegate that is invoked when the pending asynchronous operation has completed.</param>
		/// <param name="state">An object that contains any additional user-defined data. This object will be passed to the user-defined callback specified on BeginCreateDirectory method.</param>
		/// <returns>An <see cref="System.IAsyncResult"/> object that can be used to keep track of the asynchronous operation's progress.</returns>
		public IAsyncResult BeginCreateDirectory(string remotePath, AsyncCallback callback, object state) {
			FileSystemPath.ValidateRemotePath(remotePath, "remotePath");
			return InvokeAsync(callback, state, MethodInfoStore.CreateDirectory, new object[] { remotePath });
		}

		/// <summary>
		/// Begins the operation to create a directory.
		/// </summary>
		/// <param name="remotePath">The directory to create. This will be interpreted as if it is a path on the remote file system.</param>
		/// <param name="state">An object that contains any additional user-defined data. This object will be passed to the user-defined callback specified on BeginCreateDirectory method.</param>
		/// <returns>An <see cref="System.IAsyncResult"/> object that can be used to keep track of the asynchronous operation's progress.</returns>
		public IAsyncResult BeginCreateDirectory(string remotePath, object state) {
			return BeginCreateDirectory(remotePath, new AsyncCallback(OnCreateDirectoryCompleted), state);
		}

		/// <summary>
		/// Begins the operation to create a directory.
		/// </summary>
		/// <param name="remotePath">The directory to create. This will be interpreted as if it is a path on the remote file system.</param>
		/// <returns>An <see cref="System.IAsyncResult"/> object that can be used to keep track of the asynchronous operation's progress.</returns>
		public IAsyncResult BeginCreateDirectory(string remotePath) {
			return BeginCreateDirectory(remotePath, new AsyncCallback(OnCreateDirectoryCompleted), null);
		}

		/// <summary>
		/// Waits for the pending asynchronous directory creation to complete.
		/// </summary>
		/// <param name="asyncResult">An <see cref="System.IAsyncResult"/> that references the pending asynchronous request.</param>
		public void EndCreateDirectory(IAsyncResult asyncResult) {
			EndInvoke(asyncResult, MethodInfoStore.CreateDirectory);
		}

		#endregion
		
		#region SetCurrentDirectory
		
		/// <summary>
		/// Occurs after a BeginSetCurrentDirectory call has been completed.
		/// </summary>
		[Description("Occurs after a BeginSetCurrentDirectory call has been completed.")]
		public event EventHandler<AsyncMethodCompletedEventArgs> SetCurrentDirectoryCompleted {
			add {
				EventHandler<AsyncMethodCompletedEventArgs> initialValue;
				EventHandler<AsyncMethodCompletedEventArgs> combinedValue;
				do {
					initialValue = _setCurrentDirectoryCompleted;
					combinedValue = (EventHandler<AsyncMethodCompletedEventArgs>) Delegate.Combine(initialValue, value);
				} while (System.Threading.Interlocked.CompareExchange(ref _setCurrentDirectoryCompleted, combinedValue, initialValue) != initialValue);
			}
			remove {
				EventHandler<AsyncMethodCompletedEventArgs> initialValue;
				EventHandler<AsyncMethodCompletedEventArgs> removedValue;
				do {
					initialValue = _setCurrentDirectoryCompleted;
					removedValue = (EventHandler<AsyncMethodCompletedEventArgs>) Delegate.Remove(initialValue, value);
				} while (System.Threading.Interlocked.CompareExchange(ref _setCurrentDirectoryCompleted, removedValue, initialValue) != initialValue);
			}
		}
		
		private EventHandler<AsyncMethodCompletedEventArgs> _setCurrentDirectoryCompleted;

		/// <summary>
		/// Raises the <see cref="SetCurrentDirectoryCompleted"/> event.
		/// </summary>
		/// <param name="asyncResult">A <see cref="System.IAsyncResult"/> that contains information about the operation.</param>
		protected virtual void OnSetCurrentDirectoryCompleted(IAsyncResult asyncResult) {
			if (_setCurrentDirectoryCompleted != null) {
				if (_synchronizingObject != null) {
					EventHandler<AsyncMethodCompletedEventArgs> handler = _setCurrentDirectoryCompleted;
					object[] args = new object[] {this, new AsyncMethodCompletedEventArgs(asyncResult)};
					_synchronizingObject.BeginInvoke(handler, args);
				}
				else {
					_setCurrentDirectoryCompleted(this, new AsyncMethodCompletedEventArgs(asyncResult));
				}
			}
		}

		/// <summary>
		/// Begins the operation to view or change the current remote directory.
		/// </summary>
        /// <param name="remotePath">The new remote directory. This will be interpreted as if it is a remote path on the remote file system.</param>
        /// <param name="callback">Delegate that is invoked when the pending asynchronous operation has completed.</param>
        /// <param name="state">An object that contains any additional user-defined data. This object will be passed to the user-defined callback specified on BeginSetCurrentDirectory method.</param>
        /// <returns>An <see cref="System.IAsyncResult"/> object that can be used to keep track of the asynchronous operation's progress.</returns>
        public IAsyncResult BeginSetCurrentDirectory(string remotePath, AsyncCallback callback, object state) {
			FileSystemPath.ValidateRemotePathCanBeEmpty(remotePath, "remotePath");
			return InvokeAsync(callback, state, MethodInfoStore.SetCurrentDirectory, new object[] { remotePath} );
		}

		/// <summary>
		/// Begins the operation to view or change the current remote directory.
		/// </summary>
        /// <param name="remotePath">The new remote directory. This will be interpreted as if it is a remote path on the remote file system.</param>
        /// <param name="state">An object that contains any additional user-defined data. This object will be passed to the user-defined callback specified on BeginSetCurrentDirectory method.</param>
        /// <returns>An <see cref="System.IAsyncResult"/> object that can be used to keep track of the asynchronous operation's progress.</returns>
        public IAsyncResult BeginSetCurrentDirectory(string remotePath, object state) {
			return BeginSetCurrentDirectory(remotePath, new AsyncCallback(OnSetCurrentDirectoryCompleted), state);
		}

		/// <summary>
		/// Begins the operation to view or change the current remote directory.
		/// </summary>
        /// <param name="remotePath">The new remote directory. This will be interpreted as if it is a remote path on the remote file system.</param>
        /// <returns>An <see cref="System.IAsyncResult"/> object that can be used to keep track of the asynchronous operation's progress.</returns>
        public IAsyncResult BeginSetCurrentDirectory(string remotePath) {
			return BeginSetCurrentDirectory(remotePath, new AsyncCallback(OnSetCurrentDirectoryCompleted), null);
		}

		/// <summary>
		/// Waits for the pending asynchronous current directory change operation to complete.
		/// </summary>
		/// <param name="asyncResult">An <see cref="System.IAsyncResult"/> that references the pending asynchronous request.</param>
		public void EndSetCurrentDirectory(IAsyncResult asyncResult) {
			EndInvoke(asyncResult, MethodInfoStore.SetCurrentDirectory);
		}
			
		#endregion

		#region DeleteFile
		
		/// <summary>
		/// Occurs after a BeginDeleteFile call has been completed.
		/// </summary>
		[Description("Occurs after a BeginDeleteFile call has been completed.")]
		public event EventHandler<AsyncMethodCompletedEventArgs> DeleteFileCompleted {
			add {
				EventHandler<AsyncMethodCompletedEventArgs> initialValue;
				EventHandler<AsyncMethodCompletedEventArgs> combinedValue;
				do {
					initialValue = _deleteFileCompleted;
					combinedValue = (EventHandler<AsyncMethodCompletedEventArgs>) Delegate.Combine(initialValue, value);
				} while (System.Threading.Interlocked.CompareExchange(ref _deleteFileCompleted, combinedValue, initialValue) != initialValue);
			}
			remove {
				EventHandler<AsyncMethodCompletedEventArgs> initialValue;
				EventHandler<AsyncMethodCompletedEventArgs> removedValue;
				do {
					initialValue = _deleteFileCompleted;
					removedValue = (EventHandler<AsyncMethodCompletedEventArgs>) Delegate.Remove(initialValue, value);
				} while (System.Threading.Interlocked.CompareExchange(ref _deleteFileCompleted, removedValue, initialValue) != initialValue);
			}
		}
		
		private EventHandler<AsyncMethodCompletedEventArgs> _deleteFileCompleted;

		/// <summary>
		/// Raises the <see cref="DeleteFileCompleted"/> event.
		/// </summary>
		/// <param name="asyncResult">A <see cref="System.IAsyncResult"/> that contains information about the operation.</param>
		protected virtual void OnDeleteFileCompleted(IAsyncResult asyncResult) {
			if (_deleteFileCompleted != null) {
				if (_synchronizingObject != null) {
					EventHandler<AsyncMethodCompletedEventArgs> handler = _deleteFileCompleted;
					object[] args = new object[] {this, new AsyncMethodCompletedEventArgs(asyncResult)};
					_synchronizingObject.BeginInvoke(handler, args);
				}
				else {
					_deleteFileCompleted(this, new AsyncMethodCompletedEventArgs(asyncResult));
				}
			}
		}

		/// <summary>
		/// Begins the operation to delete a remote file.
		/// </summary>
        /// <param name="remotePath">The file to be deleted. This will be interpreted as if it is a path on the remote file system.</param>
        /// <param name="callback">Delegate that is invoked when the pending asynchronous operation has completed.</param>
        /// <param name="state">An object that contains any additional user-defined data. This object will be passed to the user-defined callback specified on BeginDeleteFile method.</param>
        /// <returns>An <see cref="System.IAsyncResult"/> object that can be used to keep track of the asynchronous operation's progress.</returns>
        public IAsyncResult BeginDeleteFile(string remotePath, AsyncCallback callback, object state) {
			FileSystemPath.ValidateRemotePath(remotePath, "remotePath");
			return InvokeAsync(callback, state, MethodInfoStore.DeleteFile, new object[] { remotePath} );
		}

		/// <summary>
		/// Begins the operation to delete a remote file.
		/// </summary>
        /// <param name="remotePath">The file to be deleted. This will be interpreted as if it is a path on the remote file system.</param>
        /// <param name="state">An object that contains any additional user-defined data. This object will be passed to the user-defined callback specified on BeginDeleteFile method.</param>
        /// <returns>An <see cref="System.IAsyncResult"/> object that can be used to keep track of the asynchronous operation's progress.</returns>
        public IAsyncResult BeginDeleteFile(string remotePath, object state) {
			return BeginDeleteFile(remotePath, new AsyncCallback(OnDeleteFileCompleted), state);
		}

		/// <summary>
		/// Begins the operation to delete a remote file.
		/// </summary>
        /// <param name="remotePath">The file to be deleted. This will be interpreted as if it is a path on the remote file system.</param>
        /// <returns>An <see cref="System.IAsyncResult"/> object that can be used to keep track of the asynchronous operation's progress.</returns>
        public IAsyncResult BeginDeleteFile(string remotePath) {
			return BeginDeleteFile(remotePath, new AsyncCallback(OnDeleteFileCompleted), null);
		}

		/// <summary>
		/// Waits for the pending asynchronous delete file operation to complete.
		/// </summary>
		/// <param name="asyncResult">An <see cref="System.IAsyncResult"/> that references the pending asynchronous request.</param>
		public void EndDeleteFile(IAsyncResult asyncResult) {
			EndInvoke(asyncResult, MethodInfoStore.DeleteFile);
		}
				
		#endregion

		#region DirectoryExists
		
		/// <summary>
		/// Occurs after a BeginDirectoryExists call has been completed.
		/// </summary>
		[Description("Occurs after a BeginDirectoryExists call has been completed.")]
		public event EventHandler<AsyncMethodCompletedEventArgs> DirectoryExistsCompleted {
			add {
				EventHandler<AsyncMethodCompletedEventArgs> initialValue;
				EventHandler<AsyncMethodCompletedEventArgs> combinedValue;
				do {
					initialValue = _directoryExistsCompleted;
					combinedValue = (EventHandler<AsyncMethodCompletedEventArgs>) Delegate.Combine(initialValue, value);
				} while (System.Threading.Interlocked.CompareExchange(ref _directoryExistsCompleted, combinedValue, initialValue) != initialValue);
			}
			remove {
				EventHandler<AsyncMethodCompletedEventArgs> initialValue;
				EventHandler<AsyncMethodCompletedEventArgs> removedValue;
				do {
					initialValue = _directoryExistsCompleted;
					removedValue = (EventHandler<AsyncMethodCompletedEventArgs>) Delegate.Remove(initialValue, value);
				} while (System.Threading.Interlocked.CompareExchange(ref _directoryExistsCompleted, removedValue, initialValue) != initialValue);
			}
		}
		
		private EventHandler<AsyncMethodCompletedEventArgs> _directoryExistsCompleted;

		/// <summary>
		/// Raises the <see cref="DirectoryExistsCompleted"/> event.
		/// </summary>
		/// <param name="asyncResult">A <see cref="System.IAsyncResult"/> that contains information about the operation.</param>
		protected virtual void OnDirectoryExistsCompleted(IAsyncResult asyncResult) {
			if (_directoryExistsCompleted != null) {
				if (_synchronizingObject != null) {
					EventHandler<AsyncMethodCompletedEventArgs> handler = _directoryExistsCompleted;
					object[] args = new object[] {this, new AsyncMethodCompletedEventArgs(asyncResult)};
					_synchronizingObject.BeginInvoke(handler, args);
				}
				else {
					_directoryExistsCompleted(this, new AsyncMethodCompletedEventArgs(asyncResult));
				}
			}
		}

		/// <summary>
		/// Begins the operation to determine whether the specified directory exists.
		/// </summary>
        /// <param name="remotePath">The directory to check. This will be interpreted as if it is a path on the remote file system.</param>
        /// <param name="callback">Delegate that is invoked when the pending asynchronous operation has completed.</param>
        /// <param name="state">An object that contains any additional user-defined data. This object will be passed to the user-defined callback specified on BeginDirectoryExists method.</param>
        /// <returns>An <see cref="System.IAsyncResult"/> object that can be used to keep track of the asynchronous operation's progress.</returns>
        public IAsyncResult BeginDirectoryExists(string remotePath, AsyncCallback callback, object state) {
			FileSystemPath.ValidateRemotePath(remotePath, "remotePath");
			return InvokeAsync(callback, state, MethodInfoStore.DirectoryExists, new object[] { remotePath} );
		}

		/// <summary>
		/// Begins the operation to determine whether the specified directory exists.
		/// </summary>
        /// <param name="remotePath">The directory to check. This will be interpreted as if it is a path on the remote file system.</param>
        /// <param name="state">An object that contains any additional user-defined data. This object will be passed to the user-defined callback specified on BeginDirectoryExists method.</param>
        /// <returns>An <see cref="System.IAsyncResult"/> object that can be used to keep track of the asynchronous operation's progress.</returns>
        public IAsyncResult BeginDirectoryExists(string remotePath, object state) {
			return BeginDirectoryExists(remotePath, new AsyncCallback(OnDirectoryExistsCompleted), state);
		}

		/// <summary>
		/// Begins the operation to determine whether the specified directory exists.
		/// </summary>
        /// <param name="remotePath">The directory to check. This will be interpreted as if it is a path on the remote file system.</param>
        /// <returns>An <see cref="System.IAsyncResult"/> object that can be used to keep track of the asynchronous operation's progress.</returns>
        public IAsyncResult BeginDirectoryExists(string remotePath) {
			return BeginDirectoryExists(remotePath, new AsyncCallback(OnDirectoryExistsCompleted), null);
		}

		/// <summary>
		/// Waits for the pending asynchronous directory existence check to complete and returns a boolean value indicating whether the directory is existent.
		/// </summary>
		/// <param name="asyncResult">An <see cref="System.IAsyncResult"/> that references the pending asynchronous request.</param>
		/// <returns>true if the directory exists; otherwise false.</returns>
		public bool EndDirectoryExists(IAsyncResult asyncResult) {
			return (bool) EndInvoke(asyncResult, MethodInfoStore.DirectoryExists);
		}
		
		#endregion

		#region FileExists
		
		/// <summary>
		/// Occurs after a BeginFileExists call has been completed.
		/// </summary>
		[Description("Occurs after a BeginFileExists call has been completed.")]
		public event EventHandler<AsyncMethodCompletedEventArgs> FileExistsCompleted {
			add {
				EventHandler<AsyncMethodCompletedEventArgs> initialValue;
				EventHandler<AsyncMethodCompletedEventArgs> combinedValue;
				do {
					initialValue = _fileExistsCompleted;
					combinedValue = (EventHandler<AsyncMethodCompletedEventArgs>) Delegate.Combine(initialValue, value);
				} while (System.Threading.Interlocked.CompareExchange(ref _fileExistsCompleted, combinedValue, initialValue) != initialValue);
			}
			remove {
				EventHandler<AsyncMethodCompletedEventArgs> initialValue;
				EventHandler<AsyncMethodCompletedEventArgs> removedValue;
				do {
					initialValue = _fileExistsCompleted;
					removedValue = (EventHandler<AsyncMethodCompletedEventArgs>) Delegate.Remove(initialValue, value);
				} while (System.Threading.Interlocked.CompareExchange(ref _fileExistsCompleted, removedValue, initialValue) != initialValue);
			}
		}
		
		private EventHandler<AsyncMethodCompletedEventArgs> _fileExistsCompleted;

		/// <summary>
		/// Raises the <see cref="FileExistsCompleted"/> event.
		/// </summary>
		/// <param name="asyncResult">A <see cref="System.IAsyncResult"/> that contains information about the operation.</param>
		protected virtual void OnFileExistsCompleted(IAsyncResult asyncResult) {
			if (_fileExistsCompleted != null) {
				if (_synchronizingObject != null) {
					EventHandler<AsyncMethodCompletedEventArgs> handler = _fileExistsCompleted;
					object[] args = new object[] {this, new AsyncMethodCompletedEventArgs(asyncResult)};
					_synchronizingObject.BeginInvoke(handler, args);
				}
				else {
					_fileExistsCompleted(this, new AsyncMethodCompletedEventArgs(asyncResult));
				}
			}
		}

		/// <summary>
		/// Begins the operation to determine whether the specified file exists.
		/// </summary>
        /// <param name="remotePath">The file to check. This will be interpreted as if it is a path on the remote file system.</param>
        /// <param name="callback">Delegate that is invoked when the pending asynchronous operation has completed.</param>
        /// <param name="state">An object that contains any additional user-defined data. This object will be passed to the user-defined callback specified on BeginFileExists method.</param>
        /// <returns>An <see cref="System.IAsyncResult"/> object that can be used to keep track of the asynchronous operation's progress.</returns>
        public IAsyncResult BeginFileExists(string remotePath, AsyncCallback callback, object state) {
			FileSystemPath.ValidateRemotePath(remotePath, "remotePath");
			return InvokeAsync(callback, state, MethodInfoStore.FileExists, new object[] { remotePath} );
		}

		/// <summary>
		/// Begins the operation to determine whether the specified file exists.
		/// </summary>
        /// <param name="remotePath">The file to check. This will be interpreted as if it is a path on the remote file system.</param>
        /// <param name="state">An object that contains any additional user-defined data. This object will be passed to the user-defined callback specified on BeginFileExists method.</param>
        /// <returns>An <see cref="System.IAsyncResult"/> object that can be used to keep track of the asynchronous operation's progress.</returns>
        public IAsyncResult BeginFileExists(string remotePath, object state) {
			return BeginFileExists(remotePath, new AsyncCallback(OnFileExistsCompleted), state);
		}

		/// <summary>
		/// Begins the operation to determine whether the specified file exists.
		/// </summary>
        /// <param name="remotePath">The file to check. This will be interpreted as if it is a path on the remote file system.</param>
        /// <returns>An <see cref="System.IAsyncResult"/> object that can be used to keep track of the asynchronous operation's progress.</returns>
        public IAsyncResult BeginFileExists(string remotePath) {
			return BeginFileExists(remotePath, new AsyncCallback(OnFileExistsCompleted), null);
		}

		/// <summary>
		/// Waits for the pending asynchronous file existence check to complete and returns a boolean value indicating whether the file is existent.
		/// </summary>
		/// <param name="asyncResult">An <see cref="System.IAsyncResult"/> that references the pending asynchronous request.</param>
		/// <returns>true if the file exists; otherwise false.</returns>
		public bool EndFileExists(IAsyncResult asyncResult) {
			return (bool) EndInvoke(asyncResult, MethodInfoStore.FileExists);
		}

		#endregion
		
		#region GetLastWriteTime
		
		/// <summary>
		/// Occurs after a BeginGetLastWriteTime call has been completed.
		/// </summary>
		[Description("Occurs after a BeginGetLastWriteTime call has been completed.")]
		public event EventHandler<AsyncMethodCompletedEventArgs> GetLastWriteTimeCompleted {
			add {
				EventHandler<AsyncMethodCompletedEventArgs> initialValue;
				EventHandler<AsyncMethodCompletedEventArgs> combinedValue;
				do {
					initialValue = _getLastWriteTimeCompleted;
					combinedValue = (EventHandler<AsyncMethodCompletedEventArgs>) Delegate.Combine(initialValue, value);
				} while (System.Threading.Interlocked.CompareExchange(ref _getLastWriteTimeCompleted, combinedValue, initialValue) != initialValue);
			}
			remove {
				EventHandler<AsyncMethodCompletedEventArgs> initialValue;
				EventHandler<AsyncMethodCompletedEventArgs> removedValue;
				do {
					initialValue = _getLastWriteTimeCompleted;
					removedValue = (EventHandler<AsyncMethodCompletedEventArgs>) Delegate.Remove(initialValue, value);
				} while (System.Threading.Interlocked.CompareExchange(ref _getLastWriteTimeCompleted, removedValue, initialValue) != initialValue);
			}
		}
		
		private EventHandler<AsyncMethodCompletedEventArgs> _getLastWriteTimeCompleted;

		/// <summary>
		/// Raises the <see cref="GetLastWriteTimeCompleted"/> event.
		/// </summary>
		/// <param name="asyncResult">A <see cref="System.IAsyncResult"/> that contains information about the operation.</param>
		protected virtual void OnGetLastWriteTimeCompleted(IAsyncResult asyncResult) {
			if (_getLastWriteTimeCompleted != null) {
				if (_synchronizingObject != null) {
					EventHandler<AsyncMethodCompletedEventArgs> handler = _getLastWriteTimeCompleted;
					object[] args = new object[] {this, new AsyncMethodCompletedEventArgs(asyncResult)};
					_synchronizingObject.BeginInvoke(handler, args);
				}
				else {
					_getLastWriteTimeCompleted(this, new AsyncMethodCompletedEventArgs(asyncResult));
				}
			}
		}

		/// <summary>
		/// Begins the operation to get the date and time the specified file or directory was last modified.
		/// </summary>
        /// <param name="remotePath">The file or directory to check. This will be interpreted as if it is a path on the remote file system.</param>
        /// <param name="callback">Delegate that is invoked when the pending asynchronous operation has completed.</param>
        /// <param name="state">An object that contains any additional user-defined data. This object will be passed to the user-defined callback specified on BeginGetLastWriteTime method.</param>
        /// <returns>An <see cref="System.IAsyncResult"/> object that can be used to keep track of the asynchronous operation's progress.</returns>
        public IAsyncResult BeginGetLastWriteTime(string remotePath, AsyncCallback callback, object state) {
			FileSystemPath.ValidateRemotePath(remotePath, "remotePath");
			return InvokeAsync(callback, state, MethodInfoStore.GetLastWriteTime, new object[] { remotePath} );
		}

		/// <summary>
		/// Begins the operation to get the date and time the specified file or directory was last modified.
		/// </summary>
        /// <param name="remotePath">The file or directory to check. This will be interpreted as if it is a path on the remote file system.</param>
        /// <param name="state">An object that contains any additional user-defined data. This object will be passed to the user-defined callback specified on BeginGetLastWriteTime method.</param>
        /// <returns>An <see cref="System.IAsyncResult"/> object that can be used to keep track of the asynchronous operation's progress.</returns>
        public IAsyncResult BeginGetLastWriteTime(string remotePath, object state) {
			return BeginGetLastWriteTime(remotePath, new AsyncCallback(OnGetLastWriteTimeCompleted), state);
		}

		/// <summary>
		/// Begins the operation to get the date and time the specified file or directory was last modified.
		/// </summary>
        /// <param name="remotePath">The file or directory to check. This will be interpreted as if it is a path on the remote file system.</param>
        /// <returns>An <see cref="System.IAsyncResult"/> object that can be used to keep track of the asynchronous operation's progress.</returns>
        public IAsyncResult BeginGetLastWriteTime(string remotePath) {
			return BeginGetLastWriteTime(remotePath, new AsyncCallback(OnGetLastWriteTimeCompleted), null);
		}

		/// <summary>
		/// Waits for the pending asynchronous get last write time operation to complete and returns the date and time that path was last written to.
		/// </summary>
		/// <param name="asyncResult">An <see cref="System.IAsyncResult"/> that references the pending asynchronous request.</param>
		/// <returns>The date and time the specified file or directory was last changed.</returns>
		public DateTime EndGetLastWriteTime(IAsyncResult asyncResult) {
			return (DateTime) EndInvoke(asyncResult, MethodInfoStore.GetLastWriteTime);
		}
		
		#endregion
		
		#region GetFileLength
		
		/// <summary>
		/// Occurs after a BeginGetFileLength call has been completed.
		/// </summary>
		[Description("Occurs after a BeginGetFileLength call has been completed.")]
		public event EventHandler<AsyncMethodCompletedEventArgs> GetFileLengthCompleted {
			add {
				EventHandler<AsyncMethodCompletedEventArgs> initialValue;
				EventHandler<AsyncMethodCompletedEventArgs> combinedValue;
				do {
					initialValue = _getFileLengthCompleted;
					combinedValue = (EventHandler<AsyncMethodCompletedEventArgs>) Delegate.Combine(initialValue, value);
				} while (System.Threading.Interlocked.CompareExchange(ref _getFileLengthCompleted, combinedValue, initialValue) != initialValue);
			}
			remove {
				EventHandler<AsyncMethodCompletedEventArgs> initialValue;
				EventHandler<AsyncMethodCompletedEventArgs> removedValue;
				do {
					initialValue = _getFileLengthCompleted;
					removedValue = (EventHandler<AsyncMethodCompletedEventArgs>) Delegate.Remove(initialValue, value);
				} while (System.Threading.Interlocked.CompareExchange(ref _getFileLengthCompleted, removedValue, initialValue) != initialValue);
			}
		}
		
		private EventHandler<AsyncMethodCompletedEventArgs> _getFileLengthCompleted;

		/// <summary>
		/// Raises the <see cref="GetFileLengthCompleted"/> event.
		/// </summary>
		/// <param name="asyncResult">A <see cref="System.IAsyncResult"/> that contains information about the operation.</param>
		protected virtual void OnGetFileLengthCompleted(IAsyncResult asyncResult) {
			if (_getFileLengthCompleted != null) {
				if (_synchronizingObject != null) {
					EventHandler<AsyncMethodCompletedEventArgs> handler = _getFileLengthCompleted;
					object[] args = new object[] {this, new AsyncMethodCompletedEventArgs(asyncResult)};
					_synchronizingObject.BeginInvoke(handler, args);
				}
				else {
					_getFileLengthCompleted(this, new AsyncMethodCompletedEventArgs(asyncResult));
				}
			}
		}

		/// <summary>
		/// Begins the operation to get the size of the specified file.
		/// </summary>
        /// <param name="remotePath">The file to check. This will be interpreted as if it is a path on the remote file system.</param>
        /// <param name="callback">Delegate that is invoked when the pending asynchronous operation has completed.</param>
        /// <param name="state">An object that contains any additional user-defined data. This object will be passed to the user-defined callback specified on BeginGetFileLength method.</param>
        /// <returns>An <see cref="System.IAsyncResult"/> object that can be used to keep track of the asynchronous operation's progress.</returns>
        public IAsyncResult BeginGetFileLength(string remotePath, AsyncCallback callback, object state) {
			FileSystemPath.ValidateRemotePath(remotePath, "remotePath");
			return InvokeAsync(callback, state, MethodInfoStore.GetFileLength, new object[] { remotePath} );
		}

        /// <summary>
        /// Begins the operation to get the size of the specified file.
        /// </summary>
        /// <param name="remotePath">The file to check. This will be interpreted as if it is a path on the remote file system.</param>
        /// <param name="state">An object that contains any additional user-defined data. This object will be passed to the user-defined callback specified on BeginGetFileLength method.</param>
        /// <returns>An <see cref="System.IAsyncResult"/> object that can be used to keep track of the asynchronous operation's progress.</returns>
        public IAsyncResult BeginGetFileLength(string remotePath, object state) {
			return BeginGetFileLength(remotePath, new AsyncCallback(OnGetFileLengthCompleted), state);
		}

        /// <summary>
        /// Begins the operation to get the size of the specified file.
        /// </summary>
        /// <param name="remotePath">The file to check. This will be interpreted as if it is a path on the remote file system.</param>
        /// <returns>An <see cref="System.IAsyncResult"/> object that can be used to keep track of the asynchronous operation's progress.</returns>
        public IAsyncResult BeginGetFileLength(string remotePath) {
			return BeginGetFileLength(remotePath, new AsyncCallback(OnGetFileLengthCompleted), null);
		}

		/// <summary>
		/// Waits for the pending asynchronous get file length operation to complete and returns a long that contains the size of the specified file.
		/// </summary>
		/// <param name="asyncResult">An <see cref="System.IAsyncResult"/> that references the pending asynchronous request.</param>
		/// <returns>The length of the current file in bytes.</returns>
		public long EndGetFileLength(IAsyncResult asyncResult) {
			return (long) EndInvoke(asyncResult, MethodInfoStore.GetFileLength);
		}
		
		#endregion
		
		#region GetFileInfo
		
		/// <summary>
		/// Occurs after a BeginGetFileInfo call has been completed.
		/// </summary>
		[Description("Occurs after a BeginGetFileInfo call has been completed.")]
		public event EventHandler<AsyncMethodCompletedEventArgs> GetFileInfoCompleted {
			add {
				EventHandler<AsyncMethodCompletedEventArgs> initialValue;
				EventHandler<AsyncMethodCompletedEventArgs> combinedValue;
				do {
					initialValue = _getFileInfoCompleted;
					combinedValue = (EventHandler<AsyncMethodCompletedEventArgs>) Delegate.Combine(initialValue, value);
				} while (System.Threading.Interlocked.CompareExchange(ref _getFileInfoCompleted, combinedValue, initialValue) != initialValue);
			}
			remove {
				EventHandler<AsyncMethodCompletedEventArgs> initialValue;
				EventHandler<AsyncMethodCompletedEventArgs> removedValue;
				do {
					initialValue = _getFileInfoCompleted;
					removedValue = (EventHandler<AsyncMethodCompletedEventArgs>) Delegate.Remove(initialValue, value);
				} while (System.Threading.Interlocked.CompareExchange(ref _getFileInfoCompleted, removedValue, initialValue) != initialValue);
			}
		}
		
		private EventHandler<AsyncMethodCompletedEventArgs> _getFileInfoCompleted;

		/// <summary>
		/// Raises the <see cref="GetFileInfoCompleted"/> event.
		/// </summary>
		/// <param name="asyncResult">A <see cref="System.IAsyncResult"/> that contains information about the operation.</param>
		protected virtual void OnGetFileInfoCompleted(IAsyncResult asyncResult) {
			if (_getFileInfoCompleted != null) {
				if (_synchronizingObject != null) {
					EventHandler<AsyncMethodCompletedEventArgs> handler = _getFileInfoCompleted;
					object[] args = new object[] {this, new AsyncMethodCompletedEventArgs(asyncResult)};
					_synchronizingObject.BeginInvoke(handler, args);
				}
				else {
					_getFileInfoCompleted(this, new AsyncMethodCompletedEventArgs(asyncResult));
				}
			}
		}

		/// <summary>
		/// Begins the operation to get an <see cref="IFileInfo"/> object which includes information about the file.
		/// </summary>
        /// <param name="remotePath">The file to query. This will be interpreted as if it is a path on the remote file system.</param>
        /// <param name="callback">Delegate that is invoked when the pending asynchronous operation has completed.</param>
        /// <param name="state">An object that contains any additional user-defined data. This object will be passed to the user-defined callback specified on BeginGetFileInfo method.</param>
        /// <returns>An <see cref="System.IAsyncResult"/> object that can be used to keep track of the asynchronous operation's progress.</returns>
        public IAsyncResult BeginGetFileInfo(string remotePath, AsyncCallback callback, object state) {
			FileSystemPath.ValidateRemotePath(remotePath, "remotePath");
			return InvokeAsync(callback, state, MethodInfoStore.GetFileInfo, new object[] { remotePath} );
		}

		/// <summary>
		/// Begins the operation to get an <see cref="IFileInfo"/> object which includes information about the file.
		/// </summary>
        /// <param name="remotePath">The file to query. This will be interpreted as if it is a path on the remote file system.</param>
        /// <param name="state">An object that contains any additional user-defined data. This object will be passed to the user-defined callback specified on BeginGetFileInfo method.</param>
        /// <returns>An <see cref="System.IAsyncResult"/> object that can be used to keep track of the asynchronous operation's progress.</returns>
        public IAsyncResult BeginGetFileInfo(string remotePath, object state) {
			return BeginGetFileInfo(remotePath, new AsyncCallback(OnGetFileInfoCompleted), state);
		}

		/// <summary>
		/// Begins the operation to get an <see cref="IFileInfo"/> object which includes information about the file.
		/// </summary>
        /// <param name="remotePath">The file to query. This will be interpreted as if it is a path on the remote file system.</param>
        /// <returns>An <see cref="System.IAsyncResult"/> object that can be used to keep track of the asynchronous operation's progress.</returns>
        public IAsyncResult BeginGetFileInfo(string remotePath) {
			return BeginGetFileInfo(remotePath, new AsyncCallback(OnGetFileInfoCompleted), null);
		}

		/// <summary>
		/// Waits for the pending asynchronous get file info operation to complete and returns a <see cref="IFileInfo"/> object that includes information about the file.
		/// </summary>
		/// <param name="asyncResult">An <see cref="System.IAsyncResult"/> that references the pending asynchronous request.</param>
		/// <returns>A <see cref="IFileInfo"/> object that includes information about the file.</returns>
		public IFileInfo EndGetFileInfo(IAsyncResult asyncResult) {
			return (IFileInfo) EndInvoke(asyncResult, MethodInfoStore.GetFileInfo);
		}
		
		#endregion
		
		#region ListDirectory
		
		/// <summary>
		/// Occurs after a BeginListDirectory call has been completed.
		/// </summary>
		[Description("Occurs after a BeginListDirectory call has been completed.")]
		public event EventHandler<AsyncMethodCompletedEventArgs> ListDirectoryCompleted {
			add {
				EventHandler<AsyncMethodCompletedEventArgs> initialValue;
				EventHandler<AsyncMethodCompletedEventArgs> combinedValue;
				do {
					initialValue = _listDirectoryCompleted;
					combinedValue = (EventHandler<AsyncMethodCompletedEventArgs>) Delegate.Combine(initialValue, value);
				} while (System.Threading.Interlocked.CompareExchange(ref _listDirectoryCompleted, combinedValue, initialValue) != initialValue);
			}
			remove {
				EventHandler<AsyncMethodCompletedEventArgs> initialValue;
				EventHandler<AsyncMethodCompletedEventArgs> removedValue;
				do {
					initialValue = _listDirectoryCompleted;
					removedValue = (EventHandler<AsyncMethodCompletedEventArgs>) Delegate.Remove(initialValue, value);
				} while (System.Threading.Interlocked.CompareExchange(ref _listDirectoryCompleted, removedValue, initialValue) != initialValue);
			}
		}
		
		private EventHandler<AsyncMethodCompletedEventArgs> _listDirectoryCompleted;

		/// <summary>
		/// Raises the <see cref="ListDirectoryCompleted"/> event.
		/// </summary>
		/// <param name="asyncResult">A <see cref="System.IAsyncResult"/> that contains information about the operation.</param>
		protected virtual void OnListDirectoryCompleted(IAsyncResult asyncResult) {
			if (_listDirectoryCompleted != null) {
				if (_synchronizingObject != null) {
					EventHandler<AsyncMethodCompletedEventArgs> handler = _listDirectoryCompleted;
					object[] args = new object[] {this, new AsyncMethodCompletedEventArgs(asyncResult)};
					_synchronizingObject.BeginInvoke(handler, args);
				}
				else {
					_listDirectoryCompleted(this, new AsyncMethodCompletedEventArgs(asyncResult));
				}
			}
		}

		/// <summary>
		/// Begins the operation to get file-system entries in the specified or current directory.
		/// </summary>
        /// <param name="path">The directory to list. This will be interpreted as if it is a path on the remote file system.</param>
        /// <param name="callback">Delegate that is invoked when the pending asynchronous operation has completed.</param>
        /// <param name="state">An object that contains any additional user-defined data. This object will be passed to the user-defined callback specified on BeginListDirectory method.</param>
        /// <returns>An <see cref="System.IAsyncResult"/> object that can be used to keep track of the asynchronous operation's progress.</returns>
        public IAsyncResult BeginListDirectory(string path, AsyncCallback callback, object state) {
			return InvokeAsync(callback, state, MethodInfoStore.ListDirectory, new object[] { path, null, false} );
		}

		/// <summary>
		/// Begins the operation to get file-system entries in the specified or current directory.
		/// </summary>
        /// <param name="path">The directory to list. This will be interpreted as if it is a path on the remote file system.</param>
        /// <param name="state">An object that contains any additional user-defined data. This object will be passed to the user-defined callback specified on BeginListDirectory method.</param>
        /// <returns>An <see cref="System.IAsyncResult"/> object that can be used to keep track of the asynchronous operation's progress.</returns>
        public IAsyncResult BeginListDirectory(string path, object state) {
			return BeginListDirectory(path, new AsyncCallback(OnListDirectoryCompleted), state);
		}

		/// <summary>
		/// Begins the operation to get file-system entries in the specified or current directory.
		/// </summary>
        /// <param name="path">The directory to list. This will be interpreted as if it is a path on the remote file system.</param>
        /// <returns>An <see cref="System.IAsyncResult"/> object that can be used to keep track of the asynchronous operation's progress.</returns>
        public IAsyncResult BeginListDirectory(string path) {
			return BeginListDirectory(path, new AsyncCallback(OnListDirectoryCompleted), null);
		}

		/// <summary>
		/// Begins the operation to get file-system entries in the current directory.
		/// </summary>
        /// <param name="callback">Delegate that is invoked when the pending asynchronous operation has completed.</param>
        /// <param name="state">An object that contains any additional user-defined data. This object will be passed to the user-defined callback specified on BeginListDirectory method.</param>
        /// <returns>An <see cref="System.IAsyncResult"/> object that can be used to keep track of the asynchronous operation's progress.</returns>
        public IAsyncResult BeginListDirectory(AsyncCallback callback, object state) {
			return BeginListDirectory(null, callback, state);
		}

		/// <summary>
		/// Begins the operation to get file-system entries in the current directory.
		/// </summary>
        /// <param name="state">An object that contains any additional user-defined data. This object will be passed to the user-defined callback specified on BeginListDirectory method.</param>
        /// <returns>An <see cref="System.IAsyncResult"/> object that can be used to keep track of the asynchronous operation's progress.</returns>
        public IAsyncResult BeginListDirectory(object state) {
			return BeginListDirectory(null, new AsyncCallback(OnListDirectoryCompleted), state);
		}

		/// <summary>
		/// Begins the operation to get file-system entries in the current directory.
		/// </summary>
        /// <returns>An <see cref="System.IAsyncResult"/> object that can be used to keep track of the asynchronous operation's progress.</returns>
        public IAsyncResult BeginListDirectory() {
			return BeginListDirectory(null, new AsyncCallback(OnListDirectoryCompleted), null);
		}

		/// <summary>
		/// Waits for the pending asynchronous directory listing operation to complete and returns an object that contains information of the file system entries in the specified directory.
		/// </summary>
		/// <param name="asyncResult">An <see cref="System.IAsyncResult"/> that references the pending asynchronous request.</param>
		/// <returns>A <see cref="IFileInfoCollection"/> object that contains information of the directory or file system entries in the specified directory.</returns>
		public IFileInfoCollection EndListDirectory(IAsyncResult asyncResult) {
			return (IFileInfoCollection) EndInvoke(asyncResult, MethodInfoStore.ListDirectory);
		}
		
		#endregion
		
		#region ListName
		
		/// <summary>
		/// Occurs after a BeginListName call has been completed.
		/// </summary>
		[Description("Occurs after a BeginListName call has been completed.")]
		public event EventHandler<AsyncMethodCompletedEventArgs> ListNameCompleted {
			add {
				EventHandler<AsyncMethodCompletedEventArgs> initialValue;
				EventHandler<AsyncMethodCompletedEventArgs> combinedValue;
				do {
					initialValue = _listNameCompleted;
					combinedValue = (EventHandler<AsyncMethodCompletedEventArgs>) Delegate.Combine(initialValue, value);
				} while (System.Threading.Interlocked.CompareExchange(ref _listNameCompleted, combinedValue, initialValue) != initialValue);
			}
			remove {
				EventHandler<AsyncMethodCompletedEventArgs> initialValue;
				EventHandler<AsyncMethodCompletedEventArgs> removedValue;
				do {
					initialValue = _listNameCompleted;
					removedValue = (EventHandler<AsyncMethodCompletedEventArgs>) Delegate.Remove(initialValue, value);
				} while (System.Threading.Interlocked.CompareExchange(ref _listNameCompleted, removedValue, initialValue) != initialValue);
			}
		}
		
		private EventHandler<AsyncMethodCompletedEventArgs> _listNameCompleted;

		/// <summary>
		/// Raises the <see cref="ListNameCompleted"/> event.
		/// </summary>
		/// <param name="asyncResult">A <see cref="System.IAsyncResult"/> that contains information about the operation.</param>
		protected virtual void OnListNameCompleted(IAsyncResult asyncResult) {
			if (_listNameCompleted != null) {
				if (_synchronizingObject != null) {
					EventHandler<AsyncMethodCompletedEventArgs> handler = _listNameCompleted;
					object[] args = new object[] {this, new AsyncMethodCompletedEventArgs(asyncResult)};
					_synchronizingObject.BeginInvoke(handler, args);
				}
				else {
					_listNameCompleted(this, new AsyncMethodCompletedEventArgs(asyncResult));
				}
			}
		}

		/// <summary>
		/// Begins the asynchronous operation to get an array of names of the files in the specified or current directory.
		/// </summary>
        /// <param name="path">The directory path from which to return the file names.</param>
        /// <param name="callback">Delegate that is invoked when the pending asynchronous operation has completed.</param>
        /// <param name="state">An object that contains any additional user-defined data. This object will be passed to the user-defined callback specified on BeginListName method.</param>
        /// <returns>An <see cref="System.IAsyncResult"/> object that can be used to keep track of the asynchronous operation's progress.</returns>
        public IAsyncResult BeginListName(string path, AsyncCallback callback, object state) {
			return InvokeAsync(callback, state, MethodInfoStore.ListName, new object[] { path} );
		}

		/// <summary>
		/// Begins the asynchronous operation to get an array of names of the files in the specified or current directory.
		/// </summary>
        /// <param name="path">The directory path from which to return the file names.</param>
        /// <param name="state">An object that contains any additional user-defined data. This object will be passed to the user-defined callback specified on BeginListName method.</param>
        /// <returns>An <see cref="System.IAsyncResult"/> object that can be used to keep track of the asynchronous operation's progress.</returns>
        public IAsyncResult BeginListName(string path, object state) {
			return BeginListName(path, new AsyncCallback(OnListNameCompleted), state);
		}

		/// <summary>
		/// Begins the asynchronous operation to get an array of names of the files in the specified or current directory.
		/// </summary>
        /// <param name="path">The directory path from which to return the file names.</param>
        /// <returns>An <see cref="System.IAsyncResult"/> object that can be used to keep track of the asynchronous operation's progress.</returns>
        public IAsyncResult BeginListName(string path) {
			return BeginListName(path, new AsyncCallback(OnListNameCompleted), null);
		}

		/// <summary>
		/// Begins the asynchronous operation to get an array of names of the files in the current directory.
		/// </summary>
        /// <param name="callback">Delegate that is invoked when the pending asynchronous operation has completed.</param>
        /// <param name="state">An object that contains any additional user-defined data. This object will be passed to the user-defined callback specified on BeginListName method.</param>
        /// <returns>An <see cref="System.IAsyncResult"/> object that can be used to keep track of the asynchronous operation's progress.</returns>
        public IAsyncResult BeginListName(AsyncCallback callback, object state) {
			return InvokeAsync(callback, state, MethodInfoStore.ListName, new object[] { null } );
		}

		/// <summary>
		/// Begins the asynchronous operation to get an array of names of the files in the current directory.
		/// </summary>
        /// <param name="state">An object that contains any additional user-defined data. This object will be passed to the user-defined callback specified on BeginListName method.</param>
        /// <returns>An <see cref="System.IAsyncResult"/> object that can be used to keep track of the asynchronous operation's progress.</returns>
        public IAsyncResult BeginListName(object state) {
			return InvokeAsync(new AsyncCallback(OnListNameCompleted), state, MethodInfoStore.ListName, new object[] { null } );
		}

		/// <summary>
		/// Begins the asynchronous operation to get an array of names of the files in the current directory.
		/// </summary>
        /// <returns>An <see cref="System.IAsyncResult"/> object that can be used to keep track of the asynchronous operation's progress.</returns>
        public IAsyncResult BeginListName() {
			return InvokeAsync(new AsyncCallback(OnListNameCompleted), null, MethodInfoStore.ListName, new object[] { null } );
		}

		/// <summary>
		/// Waits for the pending asynchronous retrieve file names operation to complete and returns an array that contains the names of files in the specified directory.
		/// </summary>
		/// <param name="asyncResult">An <see cref="System.IAsyncResult"/> that references the pending asynchronous request.</param>
		/// <returns>An array containing the names of the files located in the directory specified by path, if files were found; otherwise, an empty array.</returns>
		public string[] EndListName(IAsyncResult asyncResult) {
			return (string[]) EndInvoke(asyncResult, MethodInfoStore.ListName);
		}
		
		#endregion
		
		#region ListRawName
		
		/// <summary>
		/// Occurs after a BeginListRawName call has been completed.
		/// </summary>
		[Description("Occurs after a BeginListRawName call has been completed.")]
		public event EventHandler<AsyncMethodCompletedEventArgs> ListRawNameCompleted {
			add {
				EventHandler<AsyncMethodCompletedEventArgs> initialValue;
				EventHandler<AsyncMethodCompletedEventArgs> combinedValue;
				do {
					initialValue = _listRawNameCompleted;
					combinedValue = (EventHandler<AsyncMethodCompletedEventArgs>) Delegate.Combine(initialValue, value);
				} while (System.Threading.Interlocked.CompareExchange(ref _listRawNameCompleted, combinedValue, initialValue) != initialValue);
			}
			remove {
				EventHandler<AsyncMethodCompletedEventArgs> initialValue;
				EventHandler<AsyncMethodCompletedEventArgs> removedValue;
				do {
					initialValue = _listRawNameCompleted;
					removedValue = (EventHandler<AsyncMethodCompletedEventArgs>) Delegate.Remove(initialValue, value);
				} while (System.Threading.Interlocked.CompareExchange(ref _listRawNameCompleted, removedValue, initialValue) != initialValue);
			}
		}
		
		private EventHandler<AsyncMethodCompletedEventArgs> _listRawNameCompleted;

		/// <summary>
		/// Raises the <see cref="ListRawNameCompleted"/> event.
		/// </summary>
		/// <param name="asyncResult">A <see cref="System.IAsyncResult"/> that contains information about the operation.</param>
		protected virtual void OnListRawNameCompleted(IAsyncResult asyncResult) {
			if (_listRawNameCompleted != null) {
				if (_synchronizingObject != null) {
					EventHandler<AsyncMethodCompletedEventArgs> handler = _listRawNameCompleted;
					object[] args = new object[] {this, new AsyncMethodCompletedEventArgs(asyncResult)};
					_synchronizingObject.BeginInvoke(handler, args);
				}
				else {
					_listRawNameCompleted(this, new AsyncMethodCompletedEventArgs(asyncResult));
				}
			}
		}

		/// <summary>
		/// Begins the asynchronous operation to get an array of names of the files in the specified or current directory.
		/// </summary>
        /// <param name="path">The directory path from which to return the file names.</param>
        /// <param name="callback">Delegate that is invoked when the pending asynchronous operation has completed.</param>
        /// <param name="state">An object that contains any additional user-defined data. This object will be passed to the user-defined callback specified on BeginListRawName method.</param>
        /// <returns>An <see cref="System.IAsyncResult"/> object that can be used to keep track of the asynchronous operation's progress.</returns>
        public IAsyncResult BeginListRawName(string path, AsyncCallback callback, object state) {
			return InvokeAsync(callback, state, MethodInfoStore.ListRawName, new object[] { path} );
		}

		/// <summary>
		/// Begins the asynchronous operation to get an array of names of the files in the specified or current directory.
		/// </summary>
        /// <param name="path">The directory path from which to return the file names.</param>
        /// <param name="state">An object that contains any additional user-defined data. This object will be passed to the user-defined callback specified on BeginListRawName method.</param>
        /// <returns>An <see cref="System.IAsyncResult"/> object that can be used to keep track of the asynchronous operation's progress.</returns>
        public IAsyncResult BeginListRawName(string path, object state) {
			return BeginListRawName(path, new AsyncCallback(OnListRawNameCompleted), state);
		}

		/// <summary>
		/// Begins the asynchronous operation to get an array of names of the files in the specified or current directory.
		/// </summary>
        /// <param name="path">The directory path from which to return the file names.</param>
        /// <returns>An <see cref="System.IAsyncResult"/> object that can be used to keep track of the asynchronous operation's progress.</returns>
        public IAsyncResult BeginListRawName(string path) {
			return BeginListRawName(path, new AsyncCallback(OnListRawNameCompleted), null);
		}

		/// <summary>
		/// Begins the asynchronous operation to get an array of names of the files in the current directory.
		/// </summary>
        /// <param name="callback">Delegate that is invoked when the pending asynchronous operation has completed.</param>
        /// <param name="state">An object that contains any additional user-defined data. This object will be passed to the user-defined callback specified on BeginListRawName method.</param>
        /// <returns>An <see cref="System.IAsyncResult"/> object that can be used to keep track of the asynchronous operation's progress.</returns>
        public IAsyncResult BeginListRawName(AsyncCallback callback, object state) {
			return InvokeAsync(callback, state, MethodInfoStore.ListRawName, new object[] { null } );
		}

		/// <summary>
		/// Begins the asynchronous operation to get an array of names of the files in the current directory.
		/// </summary>
        /// <param name="state">An object that contains any additional user-defined data. This object will be passed to the user-defined callback specified on BeginListRawName method.</param>
        /// <returns>An <see cref="System.IAsyncResult"/> object that can be used to keep track of the asynchronous operation's progress.</returns>
        public IAsyncResult BeginListRawName(object state) {
			return InvokeAsync(new AsyncCallback(OnListRawNameCompleted), state, MethodInfoStore.ListRawName, new object[] { null } );
		}

		/// <summary>
		/// Begins the asynchronous operation to get an array of names of the files in the current directory.
		/// </summary>
        /// <returns>An <see cref="System.IAsyncResult"/> object that can be used to keep track of the asynchronous operation's progress.</returns>
        public IAsyncResult BeginListRawName() {
			return InvokeAsync(new AsyncCallback(OnListRawNameCompleted), null, MethodInfoStore.ListRawName, new object[] { null } );
		}

		/// <summary>
		/// Waits for the pending asynchronous retrieve file names operation to complete and returns an array that contains the names of files in the specified directory.
		/// </summary>
		/// <param name="asyncResult">An <see cref="System.IAsyncResult"/> that references the pending asynchronous request.</param>
		/// <returns>An array containing the names of the files located in the directory specified by path, if files were found; otherwise, an empty array.</returns>
		public string[] EndListRawName(IAsyncResult asyncResult) {
			return (string[]) EndInvoke(asyncResult, MethodInfoStore.ListRawName);
		}
		
		#endregion
		
		#region Rename
		
		/// <summary>
		/// Occurs after a BeginRename call has been completed.
		/// </summary>
		[Description("Occurs after a BeginRename call has been completed.")]
		public event EventHandler<AsyncMethodCompletedEventArgs> RenameCompleted {
			add {
				EventHandler<AsyncMethodCompletedEventArgs> initialValue;
				EventHandler<AsyncMethodCompletedEventArgs> combinedValue;
				do {
					initialValue = _renameCompleted;
					combinedValue = (EventHandler<AsyncMethodCompletedEventArgs>) Delegate.Combine(initialValue, value);
				} while (System.Threading.Interlocked.CompareExchange(ref _renameCompleted, combinedValue, initialValue) != initialValue);
			}
			remove {
				EventHandler<AsyncMethodCompletedEventArgs> initialValue;
				EventHandler<AsyncMethodCompletedEventArgs> removedValue;
				do {
					initialValue = _renameCompleted;
					removedValue = (EventHandler<AsyncMethodCompletedEventArgs>) Delegate.Remove(initialValue, value);
				} while (System.Threading.Interlocked.CompareExchange(ref _renameCompleted, removedValue, initialValue) != initialValue);
			}
		}
		
		private EventHandler<AsyncMethodCompletedEventArgs> _renameCompleted;

		/// <summary>
		/// Raises the <see cref="RenameCompleted"/> event.
		/// </summary>
		/// <param name="asyncResult">A <see cref="System.IAsyncResult"/> that contains information about the operation.</param>
		protected virtual void OnRenameCompleted(IAsyncResult asyncResult) {
			if (_renameCompleted != null) {
				if (_synchronizingObject != null) {
					EventHandler<AsyncMethodCompletedEventArgs> handler = _renameCompleted;
					object[] args = new object[] {this, new AsyncMethodCompletedEventArgs(asyncResult)};
					_synchronizingObject.BeginInvoke(handler, args);
				}
				else {
					_renameCompleted(this, new AsyncMethodCompletedEventArgs(asyncResult));
				}
			}
		}

		/// <summary>
		/// Begins the operation to move a file to the specified target location.
		/// </summary>
        /// <param name="fromPath">The path of the file that will be moved. This will be interpreted as if it is a path on the remote file system.</param>
        /// <param name="toPath">The new path. This will be interpreted as if it is a path on the remote file system.</param>
        /// <param name="callback">Delegate that is invoked when the pending asynchronous operation has completed.</param>
        /// <param name="state">An object that contains any additional user-defined data. This object will be passed to the user-defined callback specified on BeginRename method.</param>
        /// <returns>An <see cref="System.IAsyncResult"/> object that can be used to keep track of the asynchronous operation's progress.</returns>
        public IAsyncResult BeginRename(string fromPath, string toPath, AsyncCallback callback, object state) {
			FileSystemPath.ValidateRemotePath(fromPath, "fromPath");
			FileSystemPath.ValidateRemotePath(toPath, "toPath");
			return InvokeAsync(callback, state, MethodInfoStore.Rename, new object[] { fromPath, toPath} );
		}

		/// <summary>
		/// Begins the operation to move a file to the specified target location.
		/// </summary>
        /// <param name="fromPath">The path of the file that will be moved. This will be interpreted as if it is a path on the remote file system.</param>
        /// <param name="toPath">The new path. This will be interpreted as if it is a path on the remote file system.</param>
        /// <param name="state">An object that contains any additional user-defined data. This object will be passed to the user-defined callback specified on BeginRename method.</param>
        /// <returns>An <see cref="System.IAsyncResult"/> object that can be used to keep track of the asynchronous operation's progress.</returns>
        public IAsyncResult BeginRename(string fromPath, string toPath, object state) {
			return BeginRename(fromPath, toPath, new AsyncCallback(OnRenameCompleted), state);
		}

		/// <summary>
		/// Begins the operation to move a file to the specified target location.
		/// </summary>
        /// <param name="fromPath">The path of the file that will be moved. This will be interpreted as if it is a path on the remote file system.</param>
        /// <param name="toPath">The new path. This will be interpreted as if it is a path on the remote file system.</param>
        /// <returns>An <see cref="System.IAsyncResult"/> object that can be used to keep track of the asynchronous operation's progress.</returns>
        public IAsyncResult BeginRename(string fromPath, string toPath) {
			return BeginRename(fromPath, toPath, new AsyncCallback(OnRenameCompleted), null);
		}

		/// <summary>
		/// Waits for the pending asynchronous rename operation to complete.
		/// </summary>
		/// <param name="asyncResult">An <see cref="System.IAsyncResult"/> that references the pending asynchronous request.</param>
		public void EndRename(IAsyncResult asyncResult) {
			EndInvoke(asyncResult, MethodInfoStore.Rename);
		}
		
		#endregion
		
		#region SetLastWriteTime
		
		/// <summary>
		/// Occurs after a BeginSetLastWriteTime call has been completed.
		/// </summary>
		[Description("Occurs after a BeginSetLastWriteTime call has been completed.")]
		public event EventHandler<AsyncMethodCompletedEventArgs> SetLastWriteTimeCompleted {
			add {
				EventHandler<AsyncMethodCompletedEventArgs> initialValue;
				EventHandler<AsyncMethodCompletedEventArgs> combinedValue;
				do {
					initialValue = _setLastWriteTimeCompleted;
					combinedValue = (EventHandler<AsyncMethodCompletedEventArgs>) Delegate.Combine(initialValue, value);
				} while (System.Threading.Interlocked.CompareExchange(ref _setLastWriteTimeCompleted, combinedValue, initialValue) != initialValue);
			}
			remove {
				EventHandler<AsyncMethodCompletedEventArgs> initialValue;
				EventHandler<AsyncMethodCompletedEventArgs> removedValue;
				do {
					initialValue = _setLastWriteTimeCompleted;
					removedValue = (EventHandler<AsyncMethodCompletedEventArgs>) Delegate.Remove(initialValue, value);
				} while (System.Threading.Interlocked.CompareExchange(ref _setLastWriteTimeCompleted, removedValue, initialValue) != initialValue);
			}
		}
		
		private EventHandler<AsyncMethodCompletedEventArgs> _setLastWriteTimeCompleted;

		/// <summary>
		/// Raises the <see cref="SetLastWriteTimeCompleted"/> event.
		/// </summary>
		/// <param name="asyncResult">A <see cref="System.IAsyncResult"/> that contains information about the operation.</param>
		protected virtual void OnSetLastWriteTimeCompleted(IAsyncResult asyncResult) {
			if (_setLastWriteTimeCompleted != null) {
				if (_synchronizingObject != null) {
					EventHandler<AsyncMethodCompletedEventArgs> handler = _setLastWriteTimeCompleted;
					object[] args = new object[] {this, new AsyncMethodCompletedEventArgs(asyncResult)};
					_synchronizingObject.BeginInvoke(handler, args);
				}
				else {
					_setLastWriteTimeCompleted(this, new AsyncMethodCompletedEventArgs(asyncResult));
				}
			}
		}

		/// <summary>
		/// Begins the asynchronous operation to set the date and time that the specified file or directory was last written to.
		/// </summary>
        /// <param name="remotePath">The file or directory for which to set the date and time information. This will be interpreted as if it is a path on the remote file system.</param>
        /// <param name="newDateTime">An instance containing the value to set for the new date and time.</param>
        /// <param name="callback">Delegate that is invoked when the pending asynchronous operation has completed.</param>
        /// <param name="state">An object that contains any additional user-defined data. This object will be passed to the user-defined callback specified on BeginSetLastWriteTime method.</param>
        /// <returns>An <see cref="System.IAsyncResult"/> object that can be used to keep track of the asynchronous operation's progress.</returns>
        public IAsyncResult BeginSetLastWriteTime(string remotePath, DateTime newDateTime, AsyncCallback callback, object state) {
			FileSystemPath.ValidateRemotePath(remotePath, "remotePath");
			return InvokeAsync(callback, state, MethodInfoStore.SetLastWriteTime, new object[] { remotePath, newDateTime} );
		}

		/// <summary>
		/// Begins the asynchronous operation to set the date and time that the specified file or directory was last written to.
		/// </summary>
        /// <param name="remotePath">The file or directory for which to set the date and time information. This will be interpreted as if it is a path on the remote file system.</param>
        /// <param name="newDateTime">An instance containing the value to set for the new date and time.</param>
        /// <param name="state">An object that contains any additional user-defined data. This object will be passed to the user-defined callback specified on BeginSetLastWriteTime method.</param>
        /// <returns>An <see cref="System.IAsyncResult"/> object that can be used to keep track of the asynchronous operation's progress.</returns>
        public IAsyncResult BeginSetLastWriteTime(string remotePath, DateTime newDateTime, object state) {
			return BeginSetLastWriteTime(remotePath, newDateTime, new AsyncCallback(OnSetLastWriteTimeCompleted), state);
		}

		/// <summary>
		/// Begins the asynchronous operation to set the date and time that the specified file or directory was last written to.
		/// </summary>
        /// <param name="remotePath">The file or directory for which to set the date and time information. This will be interpreted as if it is a path on the remote file system.</param>
        /// <param name="newDateTime">An instance containing the value to set for the new date and time.</param>
        /// <returns>An <see cref="System.IAsyncResult"/> object that can be used to keep track of the asynchronous operation's progress.</returns>
        public IAsyncResult BeginSetLastWriteTime(string remotePath, DateTime newDateTime) {
			return BeginSetLastWriteTime(remotePath, newDateTime, new AsyncCallback(OnSetLastWriteTimeCompleted), null);
		}

		/// <summary>
		/// Waits for the pending asynchronous set last file write time operation to complete.
		/// </summary>
		/// <param name="asyncResult">An <see cref="System.IAsyncResult"/> that references the pending asynchronous request.</param>
		public void EndSetLastWriteTime(IAsyncResult asyncResult) {
			EndInvoke(asyncResult, MethodInfoStore.SetLastWriteTime);
		}
		
		#endregion

		#region ThreadsCompleted
		private ThreadsCompletedEventHandler _threadsCompleted;
		/// <summary>
		/// Occurs after all threads used to upload or download files have been completed.
		/// </summary>
		[Description("Occurs after all threads used to upload or download files have been completed.")]
		public event ThreadsCompletedEventHandler ThreadsCompleted {
			add {
				ThreadsCompletedEventHandler initialValue;
				ThreadsCompletedEventHandler combinedValue;
				do {
					initialValue = _threadsCompleted;
					combinedValue = (ThreadsCompletedEventHandler) Delegate.Combine(initialValue, value);
				} while (System.Threading.Interlocked.CompareExchange(ref _threadsCompleted, combinedValue, initialValue) != initialValue);
			}
			remove {
				ThreadsCompletedEventHandler initialValue;
				ThreadsCompletedEventHandler removedValue;
				do {
					initialValue = _threadsCompleted;
					removedValue = (ThreadsCompletedEventHandler) Delegate.Remove(initialValue, value);
				} while (System.Threading.Interlocked.CompareExchange(ref _threadsCompleted, removedValue, initialValue) != initialValue);
			}
		}		
		/// <summary>
		/// Raises the <see cref="ThreadsCompleted"/> event.
		/// </summary>
		/// <param name="e">A <see cref="ThreadsCompletedEventArgs"/> object containing event data.</param>
		protected virtual void OnThreadsCompleted(ThreadsCompletedEventArgs e) {
			if (_threadsCompleted != null) {
				_threadsCompleted(this, e);
			}
		}
		#endregion

		#region ThreadCompleted
		private ThreadCompletedEventHandler _threadCompleted;
		/// <summary>
		/// Occurs after the thread using this class instance has been completed.
		/// </summary>
		[Description("Occurs after the thread using this class instance has been completed.")]
		public event ThreadCompletedEventHandler ThreadCompleted {
			add {
				ThreadCompletedEventHandler initialValue;
				ThreadCompletedEventHandler combinedValue;
				do {
					initialValue = _threadCompleted;
					combinedValue = (ThreadCompletedEventHandler) Delegate.Combine(initialValue, value);
				} while (System.Threading.Interlocked.CompareExchange(ref _threadCompleted, combinedValue, initialValue) != initialValue);
			}
			remove {
				ThreadCompletedEventHandler initialValue;
				ThreadCompletedEventHandler removedValue;
				do {
					initialValue = _threadCompleted;
					removedValue = (ThreadCompletedEventHandler) Delegate.Remove(initialValue, value);
				} while (System.Threading.Interlocked.CompareExchange(ref _threadCompleted, removedValue, initialValue) != initialValue);
			}
		}
		/// <summary>
		/// Raises the <see cref="ThreadCompleted"/> event.
		/// </summary>
		/// <param name="e">A <see cref="ThreadCompletedEventArgs"/> object containing event data.</param>
		protected virtual void OnThreadCompleted(ThreadCompletedEventArgs e) {
			if (_threadCompleted != null) {
				_threadCompleted(this, e);
			}
		}
		#endregion

		#region Miscellaneous
		private System.ComponentModel.ISynchronizeInvoke _synchronizingObject;
		/// <summary>
		/// Specifies the object used to marshal event-handler calls when they are rised.
		/// </summary>
		[Category("Behavior")]
		[DefaultValue(null)]
		[Description("Specifies the object used to marshal event-handler calls when they are rised.")]
		public System.ComponentModel.ISynchronizeInvoke SynchronizingObject {
			get {
				// At design time, the designer's root component is adopted as the synchronizing
				// object when it implements ISynchronizeInvoke.
				if (_synchronizingObject == null && DesignMode) {
					System.ComponentModel.Design.IDesignerHost designer = (System.ComponentModel.Design.IDesignerHost) GetService(typeof(System.ComponentModel.Design.IDesignerHost));
					if (designer != null) {
						object baseComponent = designer.RootComponent;
						if (baseComponent != null && baseComponent is System.ComponentModel.ISynchronizeInvoke) {
							_synchronizingObject = (System.ComponentModel.ISynchronizeInvoke) baseComponent;
						}
					}
				}
				return _synchronizingObject;
			}

			set {
				_synchronizingObject = value;
			}
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public object AsyncStateObject {
			get { return _asyncState; }
			internal set { _asyncState = value; }
		}
        #endregion

        #endregion

		#region Synchronize

		private SyncApplyingChangeEventHandler _syncApplyingChange;
		/// <summary>
		/// Occurs when a file change is about to be tried while synchronizing files.
		/// </summary>
		[Description("Occurs when a file change is about to be tried while synchronizing files.")]
		public event SyncApplyingChangeEventHandler SyncApplyingChange {
			add {
				SyncApplyingChangeEventHandler initialValue;
				SyncApplyingChangeEventHandler combinedValue;
				do {
					initialValue = _syncApplyingChange;
					combinedValue = (SyncApplyingChangeEventHandler) Delegate.Combine(initialValue, value);
				} while (System.Threading.Interlocked.CompareExchange(ref _syncApplyingChange, combinedValue, initialValue) != initialValue);
			}
			remove {
				SyncApplyingChangeEventHandler initialValue;
				SyncApplyingChangeEventHandler removedValue;
				do {
					initialValue = _syncApplyingChange;
					removedValue = (SyncApplyingChangeEventHandler) Delegate.Remove(initialValue, value);
				} while (System.Threading.Interlocked.CompareExchange(ref _syncApplyingChange, removedValue, initialValue) != initialValue);
			}
		}
		/// <summary>
		/// Raises the <see cref="SyncApplyingChange"/> event.
		/// </summary>
		/// <param name="e">A <see cref="SyncApplyingChangeEventArgs"/> object containing event data that provide information about the change.</param>
		protected virtual void OnSyncApplyingChange(SyncApplyingChangeEventArgs e) {
			if (_syncApplyingChange != null) {
				_syncApplyingChange(this, e);
			}
		}

		private SyncSkippedChangeEventHandler _syncSkippedChange;
		/// <summary>
		/// Occurs when a file change is skipped while synchronizing files.
		/// </summary>
		[Description("Occurs when a file change is skipped while synchronizing files.")]
		public event SyncSkippedChangeEventHandler SyncSkippedChange {
			add {
				SyncSkippedChangeEventHandler initialValue;
				SyncSkippedChangeEventHandler combinedValue;
				do {
					initialValue = _syncSkippedChange;
					combinedValue = (SyncSkippedChangeEventHandler) Delegate.Combine(initialValue, value);
				} while (System.Threading.Interlocked.CompareExchange(ref _syncSkippedChange, combinedValue, initialValue) != initialValue);
			}
			remove {
				SyncSkippedChangeEventHandler initialValue;
				SyncSkippedChangeEventHandler removedValue;
				do {
					initialValue = _syncSkippedChange;
					removedValue = (SyncSkippedChangeEventHandler) Delegate.Remove(initialValue, value);
				} while (System.Threading.Interlocked.CompareExchange(ref _syncSkippedChange, removedValue, initialValue) != initialValue);
			}
		}
		/// <summary>
		/// Raises the <see cref="SyncSkippedChange"/> event.
		/// </summary>
		/// <param name="e">A <see cref="SyncSkippedChangeEventArgs"/> object containing event data that provide information about the change.</param>
		protected virtual void OnSyncSkippedChange(SyncSkippedChangeEventArgs e) {
			if (_syncSkippedChange != null) {
				_syncSkippedChange(this, e);
			}
		}

		private SyncAppliedChangeEventHandler _syncAppliedChange;
		/// <summary>
		/// Occurs when a file change has been applied while synchronizing files.
		/// </summary>
		[Description("Occurs when a file change has been applied while synchronizing files.")]
		public event SyncAppliedChangeEventHandler SyncAppliedChange {
			add {
				SyncAppliedChangeEventHandler initialValue;
				SyncAppliedChangeEventHandler combinedValue;
				do {
					initialValue = _syncAppliedChange;
					combinedValue = (SyncAppliedChangeEventHandler) Delegate.Combine(initialValue, value);
				} while (System.Threading.Interlocked.CompareExchange(ref _syncAppliedChange, combinedValue, initialValue) != initialValue);
			}
			remove {
				SyncAppliedChangeEventHandler initialValue;
				SyncAppliedChangeEventHandler removedValue;
				do {
					initialValue = _syncAppliedChange;
					removedValue = (SyncAppliedChangeEventHandler) Delegate.Remove(initialValue, value);
				} while (System.Threading.Interlocked.CompareExchange(ref _syncAppliedChange, removedValue, initialValue) != initialValue);
			}
		}
		/// <summary>
		/// Raises the <see cref="SyncAppliedChange"/> event.
		/// </summary>
		/// <param name="e">A <see cref="SyncAppliedChangeEventArgs"/> object containing event data that provide information about the change.</param>
		protected virtual void OnSyncAppliedChange(SyncAppliedChangeEventArgs e) {
			if (_syncAppliedChange != null) {
				_syncAppliedChange(this, e);
			}
		}

		private EventHandler<AsyncMethodCompletedEventArgs> _synchronizeCompleted;
		
		/// <summary>
		/// Occurs after a BeginSynchronize call has been completed.
		/// </summary>
		[Description("Occurs after a BeginSynchronize call has been completed.")]
		public event EventHandler<AsyncMethodCompletedEventArgs> SynchronizeCompleted {
			add {
				EventHandler<AsyncMethodCompletedEventArgs> initialValue;
				EventHandler<AsyncMethodCompletedEventArgs> combinedValue;
				do {
					initialValue = _synchronizeCompleted;
					combinedValue = (EventHandler<AsyncMethodCompletedEventArgs>) Delegate.Combine(initialValue, value);
				} while (System.Threading.Interlocked.CompareExchange(ref _synchronizeCompleted, combinedValue, initialValue) != initialValue);
			}
			remove {
				EventHandler<AsyncMethodCompletedEventArgs> initialValue;
				EventHandler<AsyncMethodCompletedEventArgs> removedValue;
				do {
					initialValue = _synchronizeCompleted;
					removedValue = (EventHandler<AsyncMethodCompletedEventArgs>) Delegate.Remove(initialValue, value);
				} while (System.Threading.Interlocked.CompareExchange(ref _synchronizeCompleted, removedValue, initialValue) != initialValue);
			}
		}
		
		/// <summary>
		/// Raises the <see cref="SynchronizeCompleted"/> event.
		/// </summary>
		/// <param name="asyncResult">A <see cref="System.IAsyncResult"/> that contains information about the operation.</param>
		protected virtual void OnSynchronizeCompleted(IAsyncResult asyncResult) {
			if (_synchronizeCompleted != null) {
				if (_synchronizingObject != null) {
					EventHandler<AsyncMethodCompletedEventArgs> handler = _synchronizeCompleted;
					object[] args = new object[] {this, new AsyncMethodCompletedEventArgs(asyncResult)};
					_synchronizingObject.BeginInvoke(handler, args);
				}
				else {
					_synchronizeCompleted(this, new AsyncMethodCompletedEventArgs(asyncResult));
				}
			}
		}

		/// <summary>
		/// Begins the operation to synchronize two directories.
		/// </summary>
        /// <param name="sourceDirectory">The directory to query.</param>
        /// <param name="destDirectory">The local target directory on the default disk file system.</param>
        /// <param name="sourceIsMaster">true if the primary replica of data is stored at source; otherwise false.</param>
        /// <param name="syncOptions">A <see cref="SyncOptions"/> object containing synchronization options.</param>
        /// <param name="callback">Delegate that is invoked when the pending asynchronous operation has completed.</param>
        /// <param name="state">An object that contains any additional user-defined data. This object will be passed to the user-defined callback specified on BeginSynchronize method.</param>
        /// <returns>An <see cref="System.IAsyncResult"/> object that can be used to keep track of the asynchronous operation's progress.</returns>
        public IAsyncResult BeginSynchronize(string sourceDirectory, string destDirectory, bool sourceIsMaster, SyncOptions syncOptions, AsyncCallback callback, object state) {
			return BeginSynchronize(DiskFileSystem.Default, sourceDirectory, destDirectory, sourceIsMaster, syncOptions, callback, state);
		}

		/// <summary>
		/// Begins the operation to synchronize two directories.
		/// </summary>
        /// <param name="sourceDirectory">The directory to query.</param>
        /// <param name="destDirectory">The local target directory on the default disk file system.</param>
        /// <param name="sourceIsMaster">true if the primary replica of data is stored at source; otherwise false.</param>
        /// <param name="syncOptions">A <see cref="SyncOptions"/> object containing synchronization options.</param>
        /// <param name="state">An object that contains any additional user-defined data. This object will be passed to the user-defined callback specified on BeginSynchronize method.</param>
        /// <returns>An <see cref="System.IAsyncResult"/> object that can be used to keep track of the asynchronous operation's progress.</returns>
        public IAsyncResult BeginSynchronize(string sourceDirectory, string destDirectory, bool sourceIsMaster, SyncOptions syncOptions, object state) {
			return BeginSynchronize(DiskFileSystem.Default, sourceDirectory, destDirectory, sourceIsMaster, syncOptions, new AsyncCallback(OnSynchronizeCompleted), state);
		}

		/// <summary>
		/// Begins the operation to synchronize two directories.
		/// </summary>
        /// <param name="sourceDirectory">The directory to query.</param>
        /// <param name="destDirectory">The local target directory on the default disk file system.</param>
        /// <param name="sourceIsMaster">true if the primary replica of data is stored at source; otherwise false.</param>
        /// <param name="syncOptions">A <see cref="SyncOptions"/> object containing synchronization options.</param>
        /// <returns>An <see cref="System.IAsyncResult"/> object that can be used to keep track of the asynchronous operation's progress.</returns>
        public IAsyncResult BeginSynchronize(string sourceDirectory, string destDirectory, bool sourceIsMaster, SyncOptions syncOptions) {
			return BeginSynchronize(DiskFileSystem.Default, sourceDirectory, destDirectory, sourceIsMaster, syncOptions, new AsyncCallback(OnSynchronizeCompleted), null);
		}

		/// <summary>
		/// Begins the operation to synchronize two directories.
		/// </summary>
		/// <param name="destination">The target <see cref="FileSystem"/> object which to be used to synchronize the directories.</param>
		/// <param name="sourceDirectory">The directory to query.</param>
		/// <param name="destDirectory">The target directory path.</param>
		/// <param name="sourceIsMaster">true if the primary replica of data is stored at source; otherwise false.</param>
		/// <param name="syncOptions">A <see cref="SyncOptions"/> object containing synchronization options.</param>
		/// <param name="callback">Delegate that is invoked when the pending asynchronous operation has completed.</param>
		/// <param name="state">An object that contains any additional user-defined data. This object will be passed to the user-defined callback specified on BeginSynchronize method.</param>
		/// <returns>An <see cref="System.IAsyncResult"/> object that can be used to keep track of the asynchronous operation's progress.</returns>
		public IAsyncResult BeginSynchronize(FileSystem destination, string sourceDirectory, string destDirectory, bool sourceIsMaster, SyncOptions syncOptions, AsyncCallback callback, object state) {
			return InvokeAsync(callback, state, MethodInfoStore.Synchronize, new object[] { destination, sourceDirectory, destDirectory, sourceIsMaster, syncOptions} );
		}
		
		/// <summary>
		/// Begins the operation to synchronize two directories.
		/// </summary>
		/// <param name="destination">The target <see cref="FileSystem"/> object which to be used to synchronize the directories.</param>
		/// <param name="sourceDirectory">The directory to query.</param>
		/// <param name="destDirectory">The target directory path.</param>
		/// <param name="sourceIsMaster">true if the primary replica of data is stored at source; otherwise false.</param>
		/// <param name="syncOptions">A <see cref="SyncOptions"/> object containing synchronization options.</param>
		/// <param name="state">An object that contains any additional user-defined data. This object will be passed to the user-defined callback specified on BeginSynchronize method.</param>
		/// <returns>An <see cref="System.IAsyncResult"/> object that can be used to keep track of the asynchronous operation's progress.</returns>
		public IAsyncResult BeginSynchronize(FileSystem destination, string sourceDirectory, string destDirectory, bool sourceIsMaster, SyncOptions syncOptions, object state) {
			return BeginSynchronize(destination, sourceDirectory, destDirectory, sourceIsMaster, syncOptions, new AsyncCallback(OnSynchronizeCompleted), state);
		}

		/// <summary>
		/// Begins the operation to synchronize two directories.
		/// </summary>
		/// <param name="destination">The target <see cref="FileSystem"/> object which to be used to synchronize the directories.</param>
		/// <param name="sourceDirectory">The directory to query.</param>
		/// <param name="destDirectory">The target directory path.</param>
		/// <param name="sourceIsMaster">true if the primary replica of data is stored at source; otherwise false.</param>
		/// <param name="syncOptions">A <see cref="SyncOptions"/> object containing synchronization options.</param>
		/// <returns>An <see cref="System.IAsyncResult"/> object that can be used to keep track of the asynchronous operation's progress.</returns>
		public IAsyncResult BeginSynchronize(FileSystem destination, string sourceDirectory, string destDirectory, bool sourceIsMaster, SyncOptions syncOptions) {
			return BeginSynchronize(destination, sourceDirectory, destDirectory, sourceIsMaster, syncOptions, new AsyncCallback(OnSynchronizeCompleted), null);
		}

		/// <summary>
		/// Waits for the pending asynchronous synchronization operation to complete.
		/// </summary>
		/// <param name="asyncResult">An <see cref="System.IAsyncResult"/> that references the pending asynchronous request.</param>
		public void EndSynchronize(IAsyncResult asyncResult) {
			EndInvoke(asyncResult, MethodInfoStore.Synchronize);
		}
		#endregion

		#region Public methods executable on synchronous threads
		
		/// <summary>
		/// Asks the thread to stop, can be called asynchronously.
		/// </summary>
		public void StopThread() {
			// Stopping also cancels the current loop, so a worker blocked in a long operation
			// notices at its next cancellation check.
			_threadState = TransferThreadState.Stopping;
			Cancel();
		}

		/// <summary>
		/// Asks the thread to pause execution, can be called asynchronously.
		/// </summary>
		public void PauseThread() {
			_threadState = TransferThreadState.Paused;
		}

		/// <summary>
		/// Determines whether the thread has been paused by calling the PauseThread method.
		/// </summary>
		/// <returns>true if the execution has been paused; otherwise false.</returns>
		public bool IsThreadPaused() {
			return _threadState == TransferThreadState.Paused;
		}

		/// <summary>
		/// Ask the thread to resume its execution if it has been paused by calling the PauseThread method, can be called asynchronously.
		/// </summary>
		public void UnpauseThread() {
			if (_threadState == TransferThreadState.Paused) {
				_threadState = TransferThreadState.Running;
			}
		}
		#endregion

		#region Private Static Methods
		/// <summary>
		/// Connects and authenticates a remote file system that is not connected yet. It returns
		/// true only when it opened the connection, so the caller knows it also owns the
		/// disconnect. Non-remote or already connected file systems return false.
		/// </summary>
		private static bool ConnectIfNeeded(IFileSystem sfs, object[] cp, object[] ap) {
			IRemoteFileSystem rfs = sfs as IRemoteFileSystem;
			if (rfs == null) {
				return false;
			}

			if (!rfs.IsConnected) {
				// Explicit parameters take precedence; otherwise the instance's stored parameters
				// are used.
				if (cp != null && cp.Length > 0) {
					rfs.Connect(cp);
				}
				else {
					rfs.Connect(rfs.GetConnectionParameters());
				}
				try {
					if (ap != null && ap.Length > 0) {
						rfs.Authenticate(ap);
					}
					else {
						rfs.Authenticate(rfs.GetAuthenticationParameters());
					}
					return true;
				}
				catch {
					// A failed authentication drops the fresh connection, so the instance is not
					// left half connected.
					rfs.Disconnect();
					throw;
				}
			}

			return false;
		}

		/// <summary>
		/// Queues the entries of one source directory: files first, then subdirectories, recursing
		/// into them when the tree is built before transfer. Handlers may skip a directory at the
		/// BuildingDirectoryStructure progress event.
		/// </summary>
		private static void BuildDirectoryTree(FileSystem source, FileSystem target, FileSystem.TransferItem parentDir, string directoryPath, FileSystem.TransferContext ctx) {
			
			FileSystemProgressEventArgs args;

			args = new FileSystemProgressEventArgs(source._asyncState, TransferState.BuildingDirectoryStructure, 0, 0, source, directoryPath, null, target, null, null, null, 0, 0, 0, null, false);
			source.OnProgress(args);
			// Both file systems get the same arguments, so a Skip set by either one drops the
			// directory.
			target.OnProgress(args);
			if (args.Skip) {
				return;
			}

			IFileInfoCollection items;
			if (source.ChangeDirectoryBeforeListing) {
				source.SetCurrentDirectory(directoryPath);
				items = source.ListDirectory(ctx.Options.SearchCondition, (ctx.Options.Recursive == RecursionMode.ScanAllSubDirectories));
			}
			else {
				items = source.ListDirectory(directoryPath, ctx.Options.SearchCondition, (ctx.Options.Recursive == RecursionMode.ScanAllSubDirectories));
			}

			IFileInfo item;
			foreach (IFileInfo entry in items) {
				item = entry;
				if (target.CancellationRequested() || source.CancellationRequested()) {
					throw new FileOperationException("The operation was cancelled.", FileOperationExceptionStatus.OperationCancelled);
				}

				// Directories are left out of this pass. They are queued after the files below, so
				// files come before subdirectories in the queue.
				if (item.IsDirectory) {
					continue;
				}

				FileSystem.TransferItem child = ctx.AddItem(source, target, ref item, parentDir, false);
				if (child != null && item.IsDirectory && ctx.Options.BuildDirectoryTreeBeforeTransfer && !ctx.Options.MoveWithoutListing) {
					BuildDirectoryTree(source, target, child, item.FullName, ctx);
				}
			}

			if (ctx.Options.Recursive != RecursionMode.None) {
				FileSystem.TransferItem child;
				foreach (IFileInfo entry in items) {
					if (target.CancellationRequested() || source.CancellationRequested()) {
						throw new FileOperationException("The operation was cancelled.", FileOperationExceptionStatus.OperationCancelled);
					}

					if (entry.IsDirectory) {
						// Directory entries bypass the link handling in AddItem. They do not count
						// toward TotalFiles, and the parent's child count is raised here instead.
						child = new FileSystem.TransferItem(entry, parentDir, false);
						ctx.AddItem(child);
						if (parentDir != null) {
							parentDir.ChildCount++;
						}
						if (ctx.Options.BuildDirectoryTreeBeforeTransfer && !ctx.Options.MoveWithoutListing) {
							BuildDirectoryTree(source, target, child, entry.FullName, ctx);
						}
					}
				}
			}
		}
		#endregion

		#region Events
		/// <summary>
		/// Asks the source's handlers first, then the destination's. It returns true, after raising
		/// SyncSkippedChange, as soon as either sets SkipChange; both see the same arguments.
		/// </summary>
		private static bool RaiseSyncApplyingChange(SyncChangeType changeType, FileSystem sourceFileSystem, FileSystem destFileSystem, IFileInfo sourceFile, IFileInfo destFile) {
			SyncApplyingChangeEventArgs e = new SyncApplyingChangeEventArgs(changeType, sourceFile, destFile);
			if (sourceFileSystem != null) {
				sourceFileSystem.OnSyncApplyingChange(e);
				if (e.SkipChange) {
					RaiseSyncSkippedChange(changeType, sourceFileSystem, destFileSystem, sourceFile, destFile);
					return true;
				}
			}
			if (destFileSystem != null) {
				destFileSystem.OnSyncApplyingChange(e);
				if (e.SkipChange) {
					RaiseSyncSkippedChange(changeType, sourceFileSystem, destFileSystem, sourceFile, destFile);
					return true;
				}
			}
			return false;
		}

		private static void RaiseSyncAppliedChange(SyncChangeType changeType, FileSystem sourceFileSystem, FileSystem destFileSystem, IFileInfo sourceFile, IFileInfo destFile) {
			SyncAppliedChangeEventArgs e = new SyncAppliedChangeEventArgs(changeType, sourceFile, destFile);
			if (sourceFileSystem != null) {
				sourceFileSystem.OnSyncAppliedChange(e);
			}
			if (destFileSystem != null) {
				destFileSystem.OnSyncAppliedChange(e);
			}
		}

		private static void RaiseSyncSkippedChange(SyncChangeType changeType, FileSystem sourceFileSystem, FileSystem destFileSystem, IFileInfo sourceFile, IFileInfo destFile) {
			SyncSkippedChangeEventArgs e = new SyncSkippedChangeEventArgs(changeType, sourceFile, destFile);
			if (sourceFileSystem != null) {
				sourceFileSystem.OnSyncSkippedChange(e);
			}
			if (destFileSystem != null) {
				destFileSystem.OnSyncSkippedChange(e);
			}
		}
		#endregion

		#region Private Static Synchronize Methods
		/// <summary>
		/// Brings destDir in line with sourceDir. Missing entries are created, differing files are
		/// updated, subdirectories are recursed into, and destination entries with no source
		/// counterpart are deleted. It returns with both current directories restored to the given
		/// originals.
		/// </summary>
		private static void SynchronizeDirectories(FileSystem source, FileSystem destination, string sourceOriginalDir, string sourceDir, string destOriginalDir, string destDir, SyncOptions syncOptions) {
			Dictionary<string, IFileInfo> destItems = new Dictionary<string, IFileInfo>();
			Dictionary<string, IFileInfo> sourceItems = new Dictionary<string, IFileInfo>();

			bool sourceChangeDir = source.ChangeDirectoryBeforeListing || source.ChangeDirectoryBeforeFileOperation;
			bool destChangeDir = destination.ChangeDirectoryBeforeListing || destination.ChangeDirectoryBeforeFileOperation;

			IFileInfoCollection fileSystemItems;
			if (destChangeDir) {
				destination.SetCurrentDirectory(destDir);
				fileSystemItems = destination.ListDirectory(syncOptions.SearchConditions, (syncOptions.Recursive == RecursionMode.ScanAllSubDirectories));
			}
			else {
				fileSystemItems = destination.ListDirectory(destDir, syncOptions.SearchConditions, (syncOptions.Recursive == RecursionMode.ScanAllSubDirectories));
			}

			// Symlinks on the destination are left out, so they are never compared or deleted.
			foreach (IFileInfo fileSystemItem in fileSystemItems) {
				if (!fileSystemItem.IsSymlink) {
					// The entries are keyed by name. Duplicate names in one listing make Add
					// throw.
					destItems.Add(fileSystemItem.Name, fileSystemItem);
				}
			}

			if (sourceChangeDir) {
				source.SetCurrentDirectory(sourceDir);
				fileSystemItems = source.ListDirectory(syncOptions.SearchConditions, (syncOptions.Recursive == RecursionMode.ScanAllSubDirectories));
			}
			else {
				fileSystemItems = source.ListDirectory(sourceDir, syncOptions.SearchConditions, (syncOptions.Recursive == RecursionMode.ScanAllSubDirectories));
			}

			string destPath;
			IFileInfo destFile;
			SyncChangeType changeType;
			bool triggerEvents;
			IFileInfo sourceFile;
			string sourceFilePath;
			string destFilePath;
			TransferOptions options;
			FileComparer comparer;
			long maxNumOfTransferredBytes;
			FileSystemProgressEventArgs args;

			foreach (IFileInfo fileSystemItem in fileSystemItems) {

				if (destination.CancellationRequested() || source.CancellationRequested()) {
					throw new FileOperationException("The operation was cancelled.", FileOperationExceptionStatus.OperationCancelled);
				}

				// Source names are recorded so that the later delete pass knows which destination
				// entries have a source counterpart.
				sourceItems.Add(fileSystemItem.Name, fileSystemItem);
				destPath = destination.CombinePath(destDir, fileSystemItem.Name);

				destItems.TryGetValue(fileSystemItem.Name, out destFile);
				if (destFile == null) {
					changeType = SyncChangeType.Create;
					// Creation events are raised only for files, and for directories when
					// recursion is on. A directory that will not be copied is neither announced
					// nor reported.
					triggerEvents = fileSystemItem.IsFile || (fileSystemItem.IsDirectory && syncOptions.Recursive != RecursionMode.None);
					if (!triggerEvents || !RaiseSyncApplyingChange(changeType, source, destination, fileSystemItem, destFile)) {
						if (fileSystemItem.IsFile) {
							// In change-directory mode the copy uses bare names, and the file info
							// is rebuilt from the name and the listed length.
							sourceFile = sourceChangeDir ? null : fileSystemItem;
							sourceFilePath = sourceChangeDir ? fileSystemItem.Name : null;
							destFilePath = destChangeDir ? fileSystemItem.Name : destPath;
							source.CopyTo(sourceFile, sourceFilePath, fileSystemItem.Length, destination, destFilePath);
						}
						else if (fileSystemItem.IsDirectory && syncOptions.Recursive != RecursionMode.None) {
							options = new TransferOptions(false, syncOptions.Recursive, true, syncOptions.SearchConditions, FileExistsResolveAction.OverwriteAll, SymlinksResolveAction.Skip, syncOptions.SyncFileDateTime);
							options.SyncMode = true;
							// A missing directory is copied whole, through the synchronous
							// transfer path, with sync events enabled.
							TransferFiles(source, fileSystemItem.FullName, (IFileInfo[]) null, destination, destPath, options, 0, false);
						}

						if (fileSystemItem.IsFile && syncOptions.SetFileDateTime) {
							try {
								if (destination.ChangeDirectoryBeforeFileOperation || destination.ChangeDirectoryBeforeListing) {
									destination.SetLastWriteTime(fileSystemItem.Name, fileSystemItem.LastWriteTime);
								}
								else {
									destination.SetLastWriteTime(destPath, fileSystemItem.LastWriteTime);
								}
							}
							catch {
								// A failed time update turns the option off on the shared
								// SyncOptions object for the rest of this run and for later calls
								// that reuse it.
								syncOptions.SetFileDateTime = false;
							}
						}

						if (triggerEvents) {
							RaiseSyncAppliedChange(changeType, source, destination, fileSystemItem, destFile);
						}
					}
				}
				else if (fileSystemItem.IsFile) {
					comparer = syncOptions.Comparer;
					if (comparer == null) {
						throw new FileOperationException("Comparer in SyncOptions is null reference.", FileOperationExceptionStatus.InvalidOperation);
					}
					
					// The progress total is the larger of the two lengths, which covers both a
					// full copy and a compare read.
					maxNumOfTransferredBytes = fileSystemItem.Length > destFile.Length ? fileSystemItem.Length : destFile.Length;

					args = new FileSystemProgressEventArgs(source._asyncState, TransferState.StartComparingFile, 0, 0, source, fileSystemItem.FullName, fileSystemItem, destination, destFile.FullName, destFile, null, 0, 0, maxNumOfTransferredBytes, null, false);
					source.OnProgress(args);
					if (args.Skip) {
						continue;
					}

					// Handlers may set a comparison result at the start-comparing event. An
					// explicit NotEqual or Resumable is acted on directly; Equal skips the file.
					// Any other value moves on to the destination's handlers, then to the
					// configured comparer.
					if ((args.ComparisonResult != FileComparisonResult.NotEqual) && (args.ComparisonResult != FileComparisonResult.Resumable)) {
						if (args.ComparisonResult == FileComparisonResult.Equal) {
							continue;
						}

						destination.OnProgress(args);
						if (args.Skip) {
							continue;
						}

						if ((args.ComparisonResult != FileComparisonResult.NotEqual) && (args.ComparisonResult != FileComparisonResult.Resumable)) {
							if (args.ComparisonResult == FileComparisonResult.Equal) {
								continue;
							}

							args = new FileSystemProgressEventArgs(source._asyncState, TransferState.FileCompared, 0, 0, source, fileSystemItem.FullName, fileSystemItem, destination, destFile.FullName, destFile, null, 0, 0, maxNumOfTransferredBytes, null, false);
							// The comparer gets the destination file first and the source second.
							args.ComparisonResult = comparer.Compare(destFile, fileSystemItem);
							source.OnProgress(args);
							destination.OnProgress(args);
						}
					}

					if (args.ComparisonResult != FileComparisonResult.Equal) {
						sourceFile = sourceChangeDir ? null : fileSystemItem;
						sourceFilePath = sourceChangeDir ? fileSystemItem.Name : null;
						destFilePath = destChangeDir ? fileSystemItem.Name : destPath;
						changeType = SyncChangeType.Update;
						if (!RaiseSyncApplyingChange(changeType, source, destination, fileSystemItem, destFile)) {
							switch (args.ComparisonResult) {
								case FileComparisonResult.NotEqual:
									source.CopyTo(sourceFile, sourceFilePath, fileSystemItem.Length, destination, destFilePath);
									break;

								case FileComparisonResult.Resumable:
									// Resume appends from the destination's current length on both
									// sides. For example, with 700 bytes present out of 1000, the
									// last 300 bytes are copied.
									source.CopyTo(sourceFile, sourceFilePath, fileSystemItem.Length, destination, destFilePath, destFile.Length, destFile.Length);
									break;
							}

							if (fileSystemItem.IsFile && syncOptions.SetFileDateTime) {
								try {
									if (destination.ChangeDirectoryBeforeFileOperation || destination.ChangeDirectoryBeforeListing) {
										destination.SetLastWriteTime(fileSystemItem.Name, fileSystemItem.LastWriteTime);
									}
									else {
										destination.SetLastWriteTime(destPath, fileSystemItem.LastWriteTime);
									}
								}
								catch {
									syncOptions.SetFileDateTime = false;
								}
							}

							RaiseSyncAppliedChange(changeType, source, destination, fileSystemItem, destFile);
						}
					}
				}
				else if (fileSystemItem.IsDirectory && syncOptions.Recursive != RecursionMode.None) {
					// Directories that exist on both sides are synchronized recursively. The
					// current directories passed as originals are restored when the nested call
					// returns.
					SynchronizeDirectories(source, destination, sourceDir, fileSystemItem.FullName, destDir, destPath, syncOptions);
				}
			}

			string deletePath;
			TransferConfirmEventArgs confirmEventArgs;

			foreach (IFileInfo entry in destItems.Values) {
				if (destination.CancellationRequested() || source.CancellationRequested()) {
					throw new FileOperationException("The operation was cancelled.", FileOperationExceptionStatus.OperationCancelled);
				}

				// Only destination entries that match the search conditions are deleted, so files
				// outside the filter survive synchronization.
				if (!sourceItems.ContainsKey(entry.Name) && entry.Matches(syncOptions.SearchConditions) && !RaiseSyncApplyingChange(SyncChangeType.Delete, source, destination, null, entry)) {
					if (entry.IsFile) {
						deletePath = destChangeDir ? entry.Name : destination.CombinePath(destDir, entry.Name);

						bool skipped = false;
						while (true) {
							try {
								destination.DeleteFile(deletePath);
								break;
							}
							catch (Exception ex) {
								XTrace.WriteLine(null, destination, TraceEventType.Verbose, 0, string.Format("Error while delete file '{0}': {1}", deletePath, ex.Message), "FileSystem");

								string msg = string.Format("Unable to delete file '{0}'.", deletePath);
								confirmEventArgs = new TransferConfirmEventArgs(msg, destination, entry, null, null, TransferConfirmNextActions.Cancel, (TransferConfirmNextActions.Retry | TransferConfirmNextActions.Skip | TransferConfirmNextActions.Cancel), ex, TransferConfirmReason.CannotDeleteFile);
								destination.OnTransferConfirm(destination, confirmEventArgs);

								if (confirmEventArgs.NextAction == TransferConfirmNextActions.Retry) {
									continue;
								}
								else if (confirmEventArgs.NextAction == TransferConfirmNextActions.Cancel) {
									throw new FileOperationException(msg, ex, FileOperationExceptionStatus.CannotDeleteFile);
								}
								else {
									skipped = true;
									break;
								}
							}
						}
						if (skipped) {
							continue;
						}
					}
					else if (entry.IsDirectory) {
						if (destChangeDir) {
							// The directory delete runs with sync events enabled, so each nested
							// item gets its own applying and applied events.
							destination.DeleteDirectoryInternal(entry.Name, syncOptions.Recursive, true, null, true);
						}
						else {
							destination.DeleteDirectoryInternal(destination.CombinePath(destDir, entry.Name), syncOptions.Recursive, true, null, true);
						}
					}

					// Reached both after a delete and when a delete was skipped by the handler
					// prompt.
					RaiseSyncAppliedChange(SyncChangeType.Delete, source, destination, null, entry);
				}
			}
			if (destination.ChangeDirectoryBeforeFileOperation || destination.ChangeDirectoryBeforeListing) {
				destination.SetCurrentDirectory(destOriginalDir);
			}
			if (source.ChangeDirectoryBeforeFileOperation || source.ChangeDirectoryBeforeListing) {
				source.SetCurrentDirectory(sourceOriginalDir);
			}
		}

		/// <summary>
		/// Synchronizes two directories.
		/// </summary>
        /// <param name="sourceDirectory">The directory to query.</param>
        /// <param name="localDirectory">The local target directory on the default disk file system.</param>
        /// <param name="sourceIsMaster">true if the primary replica of data is stored at source; otherwise false.</param>
        /// <param name="syncOptions">A <see cref="SyncOptions"/> object containing synchronization options.</param>
		public void Synchronize(string sourceDirectory, string localDirectory, bool sourceIsMaster, SyncOptions syncOptions) {
			Synchronize(this, DiskFileSystem.Default, sourceDirectory, localDirectory, sourceIsMaster, syncOptions);
		}

		/// <summary>
		/// Synchronizes two directories.
		/// </summary>
		/// <param name="destination">The target <see cref="FileSystem"/> object which to be used to synchronize the directories.</param>
		/// <param name="sourceDirectory">The directory to query.</param>
		/// <param name="destDirectory">The target directory path.</param>
		/// <param name="sourceIsMaster">true if the primary replica of data is stored at source; otherwise false.</param>
		/// <param name="syncOptions">A <see cref="SyncOptions"/> object containing synchronization options.</param>
		public void Synchronize(FileSystem destination, string sourceDirectory, string destDirectory, bool sourceIsMaster, SyncOptions syncOptions) {
			Synchronize(this, destination, sourceDirectory, destDirectory, sourceIsMaster, syncOptions);
		}

		/// <summary>
		/// Synchronizes two directories.
		/// </summary>
		/// <param name="source">The source <see cref="FileSystem"/> object which to be used to synchronize the directories.</param>
		/// <param name="destination">The target <see cref="FileSystem"/> object which to be used to synchronize the directories.</param>
		/// <param name="sourceDirectory">The directory to query.</param>
		/// <param name="destDirectory">The target directory path.</param>
		/// <param name="sourceIsMaster">true if the primary replica of data is stored at source; otherwise false.</param>
		/// <param name="syncOptions">A <see cref="SyncOptions"/> object containing synchronization options.</param>
		public static void Synchronize(FileSystem source, FileSystem destination, string sourceDirectory, string destDirectory, bool sourceIsMaster, SyncOptions syncOptions) {
			// Validates the arguments before touching either file system, so a bad call changes no
			// working directory.
			if (syncOptions == null) {
				throw new ArgumentNullException("syncOptions");
			}

			if (source == null) {
				throw new ArgumentNullException("source");
			}

			if (destination == null) {
				throw new ArgumentNullException("destination");
			}

			FileSystemPath.ValidateLocalPathCanBeEmpty(destDirectory, "destDirectory");
			FileSystemPath.ValidateRemotePathCanBeEmpty(sourceDirectory, "sourceDirectory");

			string curSourceDir = null;
			if ((source.ChangeDirectoryBeforeFileOperation || source.ChangeDirectoryBeforeListing)) {
				curSourceDir = source.GetCurrentDirectory();
			}
			// An empty source path means the current directory; a relative path is resolved
			// against it. The same holds for the destination below.
			if (sourceDirectory.Trim().Length == 0) {
				if (curSourceDir == null) {
					curSourceDir = source.GetCurrentDirectory();
				}
				sourceDirectory = curSourceDir;
			}
			else if (!source.IsPathRooted(sourceDirectory)) {
				if (curSourceDir == null) {
					curSourceDir = source.GetCurrentDirectory();
				}
				sourceDirectory = source.CombinePath(curSourceDir, sourceDirectory);
			}

			string curDestDir = null;
			if ((destination.ChangeDirectoryBeforeFileOperation || destination.ChangeDirectoryBeforeListing)) {
				curDestDir = destination.GetCurrentDirectory();
			}
			if (destDirectory.Trim().Length == 0) {
				if (curDestDir == null) {
					curDestDir = destination.GetCurrentDirectory();
				}
				destDirectory = curDestDir;
			}
			else if (!destination.IsPathRooted(destDirectory)) {
				if (curDestDir == null) {
					curDestDir = destination.GetCurrentDirectory();
				}
				destDirectory = destination.CombinePath(curDestDir, destDirectory);
			}

			// Both sides enter a loop, so Cancel on either one is seen by the cancellation checks
			// in SynchronizeDirectories.
			source.BeginLoop(BeginLoopType.Synchronize);
			destination.BeginLoop(BeginLoopType.Synchronize);

			try {
				if (sourceIsMaster) {
					SynchronizeDirectories(source, destination, curSourceDir, sourceDirectory, curDestDir, destDirectory, syncOptions);
				}
				else {
					// When the destination is the master, the roles are swapped, and data flows
					// from the destination side into the source side.
					SynchronizeDirectories(destination, source, curDestDir, destDirectory, curSourceDir, sourceDirectory, syncOptions);
				}
			}
			catch {
				// On failure, both current directories are restored on a best-effort basis before
				// rethrowing. Restore errors are swallowed so the original exception survives.
				if (source.ChangeDirectoryBeforeFileOperation || source.ChangeDirectoryBeforeListing) {
					try {
						source.SetCurrentDirectory(curSourceDir);
					}
					catch {
					}
				}
				if (destination.ChangeDirectoryBeforeFileOperation || destination.ChangeDirectoryBeforeListing) {
					try {
						destination.SetCurrentDirectory(curDestDir);
					}
					catch {
					}
				}
				throw;
			}
			finally {
				source.EndLoop();
				destination.EndLoop();
			}
		}
		#endregion

		#region Implementation
		#region TransferFiles Methods
		/// <summary>
		/// One queued source entry. Parent links form the tree that children use to wait for their
		/// directory, and ChildCount drives removal of empty directories after a move.
		/// </summary>
		private class TransferItem {
			public readonly IFileInfo FileInfo;
			public bool Created;
			public bool Failed;
			public readonly TransferItem Parent;
			public readonly bool IsTopLevel;
			public int ChildCount;
			public string ResolvedPath;

			public TransferItem(IFileInfo sourceFileInfo, TransferItem parentDirectory, bool isTopLevel) {
				FileInfo = sourceFileInfo;
				Parent = parentDirectory;
				IsTopLevel = isTopLevel;
			}
		}


		/// <summary>
		/// Shared state for one TransferFiles run: the work queue, base paths, totals and the
		/// thread bookkeeping. Fields that change during a threaded run are touched under the
		/// Context lock or a lock on Items.
		/// </summary>
		private class TransferContext {
			public string SourceBasePath;
			public string DestinationBasePath;
			public string OriginalSourceDirectory;
			public string OriginalDestinationDirectory;
			public TransferOptions Options;
			public long TotalBytes;
			public int TotalFiles;
			public int StartTicks;
			private int _nextIndex;
			private readonly Dictionary<string, bool> _resolvedLinks = new Dictionary<string, bool>();
			public readonly Dictionary<string, bool> CreatedDirectories = new Dictionary<string, bool>();
			public readonly ManualResetEvent CompletedEvent = new ManualResetEvent(false);
			public List<TransferItem> Items;
			public int ThreadCount;
			public int CompletedThreads;
			public int IdleThreads;
			public bool Finished;

			public TransferItem AddItem(FileSystem sourceFileSystem, FileSystem destFileSystem, ref IFileInfo sourceFileInfo, TransferItem parentDirectory, bool isTopLevel) {
				string currentDirPath = null;
				string msg;
				TransferConfirmEventArgs confirmEventArgs;

				// A chain of links is followed until a real entry is reached. Each hop is recorded
				// in the resolved-link set.
				while (sourceFileInfo.IsSymlink) {
					// With Skip, links are never queued and no prompt is shown.
					if (Options.SymlinksResolveAction == SymlinksResolveAction.Skip) {
						return null;
					}

					// Modes other than Follow, except Skip, ask the handlers. Both the source and
					// the destination handlers see the same arguments, so either may decide.
					if (Options.SymlinksResolveAction != SymlinksResolveAction.Follow) {
						msg = string.Format("Symlink '{0}' found.", sourceFileInfo.FullName);
						confirmEventArgs = new TransferConfirmEventArgs(msg, sourceFileSystem, sourceFileInfo, destFileSystem, null, TransferConfirmNextActions.FollowLink, TransferConfirmNextActions.FollowLink | TransferConfirmNextActions.Skip | TransferConfirmNextActions.Cancel, null, TransferConfirmReason.SymlinkDetected);
						sourceFileSystem.OnTransferConfirm(sourceFileSystem, confirmEventArgs);
						if (sourceFileSystem != destFileSystem) {
							destFileSystem.OnTransferConfirm(destFileSystem, confirmEventArgs);
						}

						if (confirmEventArgs.NextAction == TransferConfirmNextActions.Skip) {
							return null;
						}
						else if (confirmEventArgs.NextAction == TransferConfirmNextActions.Cancel) {
							throw new FileOperationException(msg, FileOperationExceptionStatus.LinkDetected);
						}
					}

					// A file system that cannot resolve links drops the item silently.
					if ((sourceFileSystem.Features & FileSystemFeatures.ResolveSymlink) == 0) {
						return null;
					}

					IFileInfo oldSourceFileInfo = sourceFileInfo;

					while (true) {
						try {
							string targetSymlinkPath = sourceFileInfo.SymlinkPath;
							sourceFileInfo = sourceFileSystem.GetFileInfo(targetSymlinkPath);
							if (sourceFileInfo == null) {
								throw new FileOperationException(string.Format("Cannot resolve symlink '{0}'.", targetSymlinkPath), FileOperationExceptionStatus.CannotResolveSymlink);
							}

							// The key is the link's own directory plus the target's name. It is
							// used both for cycle detection and, through ResolvedPath, for where
							// the item lands at the destination.
							currentDirPath = FileSystemPath.Combine(FileSystemPath.GetRemoteDirectoryName(oldSourceFileInfo.FullName), sourceFileInfo.Name);
							break;
						}
						catch (Exception ex) {
							XTrace.WriteLine(null, sourceFileSystem, TraceEventType.Verbose, 0, string.Format("Error while following the link '{0}': {1}", oldSourceFileInfo.FullName, ex.Message), "FileSystem");

							msg = string.Format("Cannot resolve symlink '{0}'.", oldSourceFileInfo.FullName);
							confirmEventArgs = new TransferConfirmEventArgs(msg, sourceFileSystem, sourceFileInfo, destFileSystem, null, TransferConfirmNextActions.Cancel, (TransferConfirmNextActions.Retry | TransferConfirmNextActions.Skip | TransferConfirmNextActions.Cancel), ex, TransferConfirmReason.CannotResolveSymlink); 
							sourceFileSystem.OnTransferConfirm(sourceFileSystem, confirmEventArgs);
							if (sourceFileSystem != destFileSystem) {
								destFileSystem.OnTransferConfirm(destFileSystem, confirmEventArgs);
							}

							if (confirmEventArgs.NextAction == TransferConfirmNextActions.Retry) {
								continue;
							}
							else if (confirmEventArgs.NextAction == TransferConfirmNextActions.Cancel) {
								throw new FileOperationException(msg, ex, FileOperationExceptionStatus.CannotResolveSymlink);
							}
							else {
								return null;
							}
						}
					}

					// Seeing the same resolved path twice means a cycle or a duplicate entry.
					// Plain Follow fails hard, the ignore mode drops it quietly, and the prompting
					// modes ask before failing.
					if (_resolvedLinks.ContainsKey(currentDirPath)) {
						if (Options.SymlinksResolveAction == SymlinksResolveAction.Follow) {
							msg = string.Format("Recursive link or duplicate item '{0}' detected. This might either be caused by recursive links or incorrect settings in the TransferOptions object. Please make sure there is no duplicate item in the list of files to transfer and the BuildDirectoryTreeBeforeTransfer parameter does cause any confliction.", oldSourceFileInfo.FullName);
							throw new FileOperationException(msg, FileOperationExceptionStatus.RecursiveLinkDetected);
						}
						else if (Options.SymlinksResolveAction == SymlinksResolveAction.FollowAndIgnoreRecursiveSymlinks) {
							return null;
						}

						msg = string.Format("Recursive symlink '{0}' found. The directory is being added twice.", oldSourceFileInfo.FullName);
						confirmEventArgs = new TransferConfirmEventArgs(msg, sourceFileSystem, sourceFileInfo, destFileSystem, null, TransferConfirmNextActions.Skip, TransferConfirmNextActions.Skip | TransferConfirmNextActions.Cancel, null, TransferConfirmReason.RecursiveSymlinkDetected);
						sourceFileSystem.OnTransferConfirm(sourceFileSystem, confirmEventArgs);
						if (sourceFileSystem != destFileSystem) {
							destFileSystem.OnTransferConfirm(destFileSystem, confirmEventArgs);
						}

						if (confirmEventArgs.NextAction == TransferConfirmNextActions.Skip) {
							return null;
						}

						msg = string.Format("Recursive link or duplicate item '{0}' detected. This might either be caused by recursive links or incorrect settings in the TransferOptions object. Please make sure there is no duplicate item in the list of files to transfer and the BuildDirectoryTreeBeforeTransfer parameter does cause any confliction.", oldSourceFileInfo.FullName);
						throw new FileOperationException(msg, FileOperationExceptionStatus.RecursiveLinkDetected);
					}

					_resolvedLinks.Add(currentDirPath, true);
				}

				TransferItem sf = new TransferItem(sourceFileInfo, parentDirectory, isTopLevel);
				// Children of a followed link inherit the resolved base path, so the whole linked
				// subtree maps under the link's name.
				if (currentDirPath == null && (parentDirectory != null) && (parentDirectory.ResolvedPath != null)) {
					currentDirPath = FileSystemPath.Combine(parentDirectory.ResolvedPath, sourceFileInfo.Name);
				}
				sf.ResolvedPath = currentDirPath;
				lock (Items) {
					Items.Add(sf);
				}
				// TotalBytes includes every queued item's length, directories included, whatever a
				// directory entry reports.
				TotalBytes += sourceFileInfo.Length;
				TotalFiles++;
				if (parentDirectory != null) {
					parentDirectory.ChildCount++;
				}

				return sf;
			}

			/// <summary>
			/// Adds a pre-built directory entry. Only files add to TotalBytes, and TotalFiles and
			/// the parent's count are left to the caller.
			/// </summary>
			public void AddItem(TransferItem item) {
				Items.Add(item);
				if (item.FileInfo.IsFile) {
					TotalBytes += item.FileInfo.Length;
				}
			}

			/// <summary>
			/// Hands out items in queue order. The index moves under a lock on the list, so no two
			/// workers get the same item even while other workers append.
			/// </summary>
			public TransferItem GetNextItem() {
				TransferItem item;

				lock (Items) {
					if (_nextIndex >= Items.Count) {
						return null;
					}

					item = Items[_nextIndex++];
				}

				return item;
			}
		}

		private class TransferWorker {
			private string _currentDestDirectory;
			private string _currentSourceDirectory;
			private Exception _error;
			public int Index;
			public TransferContext Context;
			public FileSystem SourceOwner;
			public FileSystem DestinationOwner;
			public FileSystem Source;
			public FileSystem Destination;
			public bool DisconnectSource;
			public bool DisconnectDestination;

			/// <summary>
			/// Counts this worker as idle under the context lock. When every thread that has not
			/// completed is idle, the queue is drained and no running thread can add more items, so
			/// the transfer is flagged finished. For example, with 4 threads and 1 completed, the
			/// third idle thread ends the run.
			/// </summary>
			private bool MarkIdle() {
				lock (Context) {
					Context.IdleThreads++;

					// The threads that are still alive are ThreadCount minus CompletedThreads;
					// idle and completed threads never overlap, because a thread leaves the idle
					// count before it processes an item.
					if (Context.IdleThreads == (Context.ThreadCount - Context.CompletedThreads)) {
						Context.Finished = true;
						return true;
					}
				}

				return false;
			}

			public void Run() {
				try {
					// The loop keeps running while neither worker instance is stopping, neither
					// owner is aborted, at least one thread is still active, and no thread has
					// marked the context finished.
					while (
						(
							((Source._threadState != TransferThreadState.Stopping) || (Source._threadState == TransferThreadState.Aborted)) &&
							((Destination._threadState != TransferThreadState.Stopping) || (Destination._threadState == TransferThreadState.Aborted)) &&
							(SourceOwner._threadState != TransferThreadState.Aborted) &&
							(DestinationOwner._threadState != TransferThreadState.Aborted) &&
							((Context.IdleThreads + Context.CompletedThreads) < Context.ThreadCount) &&
							(!Context.Finished)
							)
						) {

						// Only the source instance's state is checked. Paused or Stopping workers
						// sleep instead of taking items, so a paused worker keeps its place in the
						// thread count.
						if ((Source._threadState == TransferThreadState.Running) || (Source._threadState == TransferThreadState.Idle)) {
							// Get item from queue.
							TransferItem item = Context.GetNextItem();
							// An empty queue is not final while other threads may still list
							// directories and add children. The worker goes idle and polls every
							// 50 ms instead of exiting.
							if (item == null) {
								// The worker is marked idle only once per idle spell, so
								// IdleThreads is never counted twice for the same thread.
								if (Source._threadState != TransferThreadState.Idle) {
									Source._threadState = TransferThreadState.Idle;
									Destination._threadState = TransferThreadState.Idle;
									if (MarkIdle()) {
										break;
									}
								}
								Thread.Sleep(50);
							}
							else {
								// A worker that was idle and found new work must leave the idle
								// count before processing. Otherwise MarkIdle could finish the run
								// while this item is in flight.
								if (Source._threadState == TransferThreadState.Idle) {
									Source._threadState = TransferThreadState.Running;
									Destination._threadState = TransferThreadState.Running;
									// This is decremented under the Context lock, like the
									// increment in MarkIdle.
									lock (Context) {
										Context.IdleThreads--;
									}
								}
								try {
									// A false result means the item failed or its parent directory
									// failed. The worker counts itself idle and exits, leaving any
									// remaining items to the other threads.
									if (!ProcessItem(item)) {
										MarkIdle();
										break;
									}
								}
								catch {
									// Marks the item failed before rethrowing, so children waiting
									// on it as a parent stop waiting and return false instead of
									// spinning forever.
									item.Failed = true;
									throw;
								}
							}
						}
						else {
							Thread.Sleep(200);
						}
					}
				}
				catch (Exception ex) {
					XTrace.WriteLine(null, Source, TraceEventType.Verbose, 0, "Error while starting a thread: " + ex.Message, "FileSystem");

					FileOperationException fileOperationException = ex as FileOperationException;
					// Cancellation is not recorded as an error. ThreadCompleted then reports a
					// null error for a cancelled thread.
					if ((fileOperationException == null) || (fileOperationException.Status != FileOperationExceptionStatus.OperationCancelled)) {
						_error = ex;
					}
				}

				// Only connections this worker opened itself are closed: the caller's connection
				// when TransferFilesCore connected it, and always the per-thread clones.
				if (DisconnectSource) {
					IRemoteFileSystem rfs = Source as IRemoteFileSystem;
					if (rfs != null) {
						try {
							rfs.Disconnect();
						}
						catch {
						}
					}
				}

				SourceOwner.OnThreadCompleted(new ThreadCompletedEventArgs(Source, _error));
				// When source and destination share an owner, ThreadCompleted is raised only once,
				// with the source instance.
				if (SourceOwner != DestinationOwner) {
					if (DisconnectDestination) {
						IRemoteFileSystem rfs = Destination as IRemoteFileSystem;
						if (rfs != null) {
							try {
								rfs.Disconnect();
							}
							catch {
							}
						}
					}

					DestinationOwner.OnThreadCompleted(new ThreadCompletedEventArgs(Destination, _error));
				}

				// The last thread to complete does the final cleanup under the Context lock. It
				// restores the working directories, raises ThreadsCompleted, fills in the timing
				// statistics, ends the loops and releases any waiter.
				lock (Context) {
					Context.CompletedThreads++;

					if (Context.CompletedThreads == Context.ThreadCount) {
						// OriginalSourceDirectory is null when the transfer itself opened the
						// connection, because nothing needs restoring on a session that is about
						// to be closed.
						if (Context.OriginalSourceDirectory != null) {
							if ((SourceOwner.ChangeDirectoryBeforeFileOperation || SourceOwner.ChangeDirectoryBeforeListing)) {
								try {
									SourceOwner.SetCurrentDirectory(Context.OriginalSourceDirectory);
								}
								catch {
								}
							}
						}

						SourceOwner.OnThreadsCompleted(new ThreadsCompletedEventArgs());

						if (SourceOwner != DestinationOwner) {
							if (Context.OriginalDestinationDirectory != null) {
								if ((DestinationOwner.ChangeDirectoryBeforeFileOperation || DestinationOwner.ChangeDirectoryBeforeListing)) {
									try {
										DestinationOwner.SetCurrentDirectory(Context.OriginalDestinationDirectory);
									}
									catch {
									}
								}
							}

							DestinationOwner.OnThreadsCompleted(new ThreadsCompletedEventArgs());
						}

						int ticks = Environment.TickCount - Context.StartTicks;
						SourceOwner.LastTransferStatistics._elapsedTicks = DestinationOwner.LastTransferStatistics._elapsedTicks = ticks;
						// Throughput is the transferred bytes times 1000 divided by the elapsed
						// milliseconds. For example, 5,000,000 bytes over 2,500 ticks gives
						// 2,000,000 bytes per second. The ticks > 0 guard avoids dividing by zero
						// on very fast runs.
						SourceOwner.LastTransferStatistics._bytesPerSecond = DestinationOwner.LastTransferStatistics._bytesPerSecond = (ticks > 0) ? (int)(SourceOwner.LastTransferStatistics._totalBytesTransferred * 1000 / ticks) : 0;

						SourceOwner.EndLoop();
						// The owners are reset to Running so that a later TransferFiles call does
						// not start with workers that are Idle or Stopping.
						SourceOwner._threadState = TransferThreadState.Running;
						if (SourceOwner != DestinationOwner) {
							DestinationOwner.EndLoop();
							DestinationOwner._threadState = TransferThreadState.Running;
						}

						// Wakes a TransferFilesCore call that is waiting with waitForThreads set
						// to true. This is set only after all cleanup above is done.
						Context.CompletedEvent.Set();
					}
				}
			}

			/// <summary>
			/// Transfers or expands one queued item. It returns false when the item cannot proceed
			/// because it or an ancestor failed, or when a non-cancellation error was recorded on a
			/// worker thread. On the synchronous path, where Index is -1, errors propagate instead.
			/// </summary>
			public bool ProcessItem(TransferItem item) {
				// Each worker may hold its own cloned file system, so each one connects on first
				// use with the options' connection and authentication parameters.
				ConnectIfNeeded(Source, Context.Options.SrcConnectionParameters, Context.Options.SrcAuthenticationParameters);
				ConnectIfNeeded(Destination, Context.Options.DestConnectionParameters, Context.Options.DestAuthenticationParameters);

				TransferConfirmNextActions nextAction = TransferConfirmNextActions.Cancel;

				try {
					// The destination parent path of a top-level item is built once per directory.
					// CreatedDirectories is shared across threads and locked, so two workers never
					// both try to create the same tree.
					if (item.IsTopLevel) {
						// The destination path is the destination base plus the item path with the
						// source base prefix removed. For example, base "/src/" with item
						// "/src/a/b.txt" and destination base "C:\dst\" gives "C:\dst\" followed
						// by the normalized "a/b.txt". This relies on SourceBasePath ending in a
						// separator, which TransferFilesCore ensures.
						string dir = Context.DestinationBasePath + Destination.NormalizePath(item.FileInfo.FullName.Substring(Context.SourceBasePath.Length));
						dir = Destination.GetDirectoryName(dir);

						if (dir.Length > 0) {
							lock (Context.CreatedDirectories) {
								if (!Context.CreatedDirectories.ContainsKey(dir)) {
									Destination.CreateDirectoryTree(dir);
									Context.CreatedDirectories.Add(dir, true);
								}
							}
						}
					}

					// A directory is expanded here only when the tree was not built up front. Its
					// listing is then queued as children of this item.
					if (item.FileInfo.IsDirectory && !Context.Options.MoveWithoutListing) {
						IFileInfoCollection fileSystemItems = null;
						if (!Context.Options.BuildDirectoryTreeBeforeTransfer) {
							if (Source.ChangeDirectoryBeforeListing) {
								_currentSourceDirectory = item.FileInfo.FullName;
								Source.SetCurrentDirectory(item.FileInfo.FullName);
								fileSystemItems = Source.ListDirectory(Context.Options.SearchCondition, (Context.Options.Recursive == RecursionMode.ScanAllSubDirectories));
							}
							else {
								fileSystemItems = Source.ListDirectory(item.FileInfo.FullName, Context.Options.SearchCondition, (Context.Options.Recursive == RecursionMode.ScanAllSubDirectories));
							}
						}

						if (Context.Options.SameFileSystemMove && Context.Options.DeleteEmptyDirectories) {
							if ((fileSystemItems != null) && (fileSystemItems.Count == 0) || (item.ChildCount == 0)) {
								DeleteEmptyDirectory(item);
							}
						}
						bool transferDirectory = false;

						// The directory is created at the destination only when it has or may get
						// content, or when empty directories are wanted.
						if ((item.ChildCount > 0) || Context.Options.CreateEmptyDirectories || ((fileSystemItems != null) && (fileSystemItems.Count > 0))) {
							// The item is locked so that creation cannot race with child updates
							// done under the same lock.
							lock (item) {
								if (item.Parent != null) {
									// A directory cannot be created before its parent. The worker
									// polls every 20 ms and gives up as soon as any ancestor is
									// marked failed, so a failed parent never leaves its subtree
									// waiting forever.
									while (!item.Parent.Created) {
										TransferItem sf = item.Parent;

										do {
											if (sf.Failed) {
												return false;
											}

											sf = sf.Parent;
										} while (sf != null);

										Thread.Sleep(20);
									}
								}

								if (!item.Created) {
									// ResolvedPath, set when a symlink was followed, takes
									// precedence over the link's own path so the destination
									// mirrors the resolved location.
									string currentDirPath = item.ResolvedPath ?? item.FileInfo.FullName;
									string currentDestPath = Context.DestinationBasePath + Destination.NormalizePath(currentDirPath.Substring(Context.SourceBasePath.Length));

									while (true) {
										try {
											if (!Destination.DirectoryExists(currentDestPath)) {
												FileSystemProgressEventArgs args = new FileSystemProgressEventArgs(DestinationOwner._asyncState, TransferState.CreatingDirectory, 0, 0, SourceOwner, null, item.FileInfo, DestinationOwner, currentDestPath, null, null, 0, 0, 0, null, false);
												DestinationOwner.OnProgress(args);
												if (!args.Skip) {
													// With change-directory mode, the worker moves into
													// the parent once and creates the leaf by name. The
													// last directory is cached per worker to avoid
													// repeated directory changes.
													if (Destination.ChangeDirectoryBeforeFileOperation) {
														string currentDestDirPath;
														string currentDestDirName;
														FileSystemPath.SplitPath(currentDestPath, out currentDestDirPath, out currentDestDirName);
														if ((currentDestDirPath.Length > 0) && (currentDestDirPath != _currentDestDirectory)) {
															_currentDestDirectory = currentDestDirPath;
															Destination.SetCurrentDirectory(currentDestDirPath);
														}
														Destination.CreateDirectory(item.FileInfo, currentDestDirName);
													}
													else {
														Destination.CreateDirectory(item.FileInfo, currentDestPath);
													}
												}
											}

											// Created is set even when the directory already
											// existed or creation was skipped by a progress
											// handler. Children wait only for this flag, not for
											// the directory to really exist.
											item.Created = true;
											break;
										}
										catch (Exception ex) {
											XTrace.WriteLine(null, Source, TraceEventType.Verbose, 0, string.Format("Error while creating a new directory '{0}': {1}", currentDestPath, ex.Message), "FileSystem");

											string msg = string.Format("Unable to create directory '{0}'.", currentDestPath);
											TransferConfirmEventArgs confirmEventArgs = new TransferConfirmEventArgs(msg, Source, item.FileInfo, Destination, Destination.CreateFileInfo(currentDestPath, FileAttributes.Directory, 0, DefaultFileDateTime), TransferConfirmNextActions.Cancel, (TransferConfirmNextActions.Rename | TransferConfirmNextActions.Retry | TransferConfirmNextActions.Skip | TransferConfirmNextActions.Cancel), ex, TransferConfirmReason.CannotCreateDirectory);
											Source.OnTransferConfirm(Source, confirmEventArgs);
											if (SourceOwner != DestinationOwner) {
												Destination.OnTransferConfirm(Destination, confirmEventArgs);
											}

											if (confirmEventArgs.NextAction == TransferConfirmNextActions.Retry) {
												continue;
											}
											else if (confirmEventArgs.NextAction == TransferConfirmNextActions.Rename) {
												string tmpDestDirPath;
												string tmpDestDirName;
												FileSystemPath.SplitPath(currentDestPath, out tmpDestDirPath, out tmpDestDirName);
												// Rename retries creation under the new name in the
												// same parent directory.
												currentDestPath = Destination.CombinePath(tmpDestDirPath, confirmEventArgs.NewName);
												continue;
											}
											else if (confirmEventArgs.NextAction == TransferConfirmNextActions.Cancel) {
												throw new FileOperationException(msg, ex, FileOperationExceptionStatus.CannotCreateDirectory);
											}
											else {
												// Skip leaves Created false, so the listed children
												// are not queued. Any waiting children only stop
												// polling if an ancestor is marked failed.
												transferDirectory = true;
												break;
											}
										}
									}
								}
							}

							if (!transferDirectory) {
								if (fileSystemItems != null) {
									if (fileSystemItems.Count > 0) {
										// Children are added under the Context lock because
										// AddItem changes the shared item list, totals and
										// resolved-link set, which other workers read.
										lock (Context) {
											IFileInfo sourceFileInfo;
											foreach (IFileInfo entry in fileSystemItems) {
												sourceFileInfo = entry;
												// In non-recursive mode only files below this
												// directory are queued; subdirectories are dropped.
												if ((Context.Options.Recursive != RecursionMode.None) || (!sourceFileInfo.IsDirectory)) {
													Context.AddItem(Source, Destination, ref sourceFileInfo, item, false);
												}
											}
										}
									}
								}
							}
						}
					}
					else {
						// Files wait for their parent directory the same way directories do, and
						// give up if any ancestor failed.
						if (item.Parent != null) {
							while (!item.Parent.Created) {
								TransferItem sf = item.Parent;

								do {
									if (sf.Failed) {
										return false;
									}

									sf = sf.Parent;
								} while (sf != null);

								Thread.Sleep(20);
							}
						}

						string currentDirPath = item.ResolvedPath ?? item.FileInfo.FullName;
						string currentDestPath = Context.DestinationBasePath + Destination.NormalizePath(currentDirPath.Substring(Context.SourceBasePath.Length));
						IFileInfo destFileInfo = null;
						// force is set after a Retry or Rename on a failure. It bypasses the
						// exists-check and conflict resolution on the next pass, so the file is
						// written even though the destination now exists.
						bool force = false;

						while (true) {
							try {
								bool skip = false;
								if (!force) {
									if ((Destination.ChangeDirectoryBeforeFileOperation)) {
										string destPath = Destination.GetDirectoryName(currentDestPath);
										if (destPath != _currentDestDirectory) {
											_currentDestDirectory = destPath;
											if (_currentDestDirectory.Length > 0) {
												Destination.SetCurrentDirectory(_currentDestDirectory);
											}
										}
									}

									// OverwriteAll never queries the destination, which saves one
									// round trip per file.
									if (Context.Options.FileExistsResolveAction != FileExistsResolveAction.OverwriteAll) {
										destFileInfo = Destination.GetFileInfo(currentDestPath);
										if (destFileInfo != null) {
											switch (Context.Options.FileExistsResolveAction) {
												case FileExistsResolveAction.Confirm:
													{
														string msg = string.Format("File '{0}' already exists.", currentDestPath);
														TransferConfirmNextActions nextActions = (TransferConfirmNextActions.Overwrite | TransferConfirmNextActions.CheckAndOverwriteFilesWithDifferentSizes | TransferConfirmNextActions.CheckAndOverwriteOlderFiles | TransferConfirmNextActions.Rename | TransferConfirmNextActions.Retry | TransferConfirmNextActions.Skip | TransferConfirmNextActions.Cancel);
														// Resume is offered only when the source is longer
														// than the destination and both sides declare resume
														// support.
														if ((item.FileInfo.Length > destFileInfo.Length) && ((DestinationOwner.Features & FileSystemFeatures.ResumeCopyFrom) != 0) && ((SourceOwner.Features & FileSystemFeatures.ResumeCopyTo) != 0)) {
															nextActions |= TransferConfirmNextActions.ResumeFileTransfer;
														}
														TransferConfirmEventArgs confirmEventArgs = new TransferConfirmEventArgs(msg, Source, item.FileInfo, Destination, destFileInfo, TransferConfirmNextActions.Cancel, nextActions, null, TransferConfirmReason.FileAlreadyExists);
														Source.OnTransferConfirm(Source, confirmEventArgs);
														if (SourceOwner != DestinationOwner) {
															Destination.OnTransferConfirm(Destination, confirmEventArgs);
														}

														// The chosen action is kept in nextAction, so the
														// copy below can tell a resume from a full
														// overwrite.
														nextAction = confirmEventArgs.NextAction;
														if (confirmEventArgs.NextAction == TransferConfirmNextActions.Retry) {
															continue;
														}
														else if (confirmEventArgs.NextAction == TransferConfirmNextActions.Rename) {
															string tmpDestDirPath;
															string tmpDestDirName;
															FileSystemPath.SplitPath(currentDestPath, out tmpDestDirPath, out tmpDestDirName);
															currentDestPath = Destination.CombinePath(tmpDestDirPath, confirmEventArgs.NewName);
															continue;
														}
														else if (confirmEventArgs.NextAction == TransferConfirmNextActions.Cancel) {
															throw new FileOperationException(msg, FileOperationExceptionStatus.FileAlreadyExists);
														}
														else if ((confirmEventArgs.NextAction != TransferConfirmNextActions.Overwrite) && (confirmEventArgs.NextAction != TransferConfirmNextActions.ResumeFileTransfer)) {
															if (confirmEventArgs.NextAction == TransferConfirmNextActions.CheckAndOverwriteFilesWithDifferentSizes) {
																skip = destFileInfo.Length == item.FileInfo.Length;
															}
															else if ((confirmEventArgs.NextAction != TransferConfirmNextActions.CheckAndOverwriteOlderFiles) || (destFileInfo.LastWriteTime >= item.FileInfo.LastWriteTime)) {
																skip = true;
															}
														}
													}

													break;

												case FileExistsResolveAction.SkipAll:
													skip = true;
													break;

												case FileExistsResolveAction.OverwriteFilesWithDifferentSizes:
													if (destFileInfo.Length == item.FileInfo.Length) {
														skip = true;
													}
													else {
														nextAction = TransferConfirmNextActions.Overwrite;
													}
													break;

												case FileExistsResolveAction.OverwriteOlderFiles:
													if (destFileInfo.LastWriteTime >= item.FileInfo.LastWriteTime) {
														skip = true;
													}
													else {
														nextAction = TransferConfirmNextActions.Overwrite;
													}
													break;

												case FileExistsResolveAction.ResumeFileTransfer:
													// When the source is not longer than the
													// destination, nextAction stays Cancel, and the file
													// is then copied over in full rather than resumed.
													if (item.FileInfo.Length > destFileInfo.Length) {
														nextAction = TransferConfirmNextActions.ResumeFileTransfer;
													}
													break;

												case FileExistsResolveAction.CustomCompare:
													{
														FileComparer comparer = Context.Options.Comparer;
														if (comparer == null) {
															throw new ArgumentException("CustomCompare mode selected but the custom Comparer is null reference.");
														}

														// Only an exact Equal result from the custom
														// comparer skips the file; every other result
														// overwrites it.
														if (comparer.Compare(item.FileInfo, destFileInfo) == FileComparisonResult.Equal) {
															skip = true;
														}
													}
													break;
											}
										}
									}
								}

								if (!skip) {
									bool changeSourceDir = false;
									bool changeDestDir = false;

									if ((Source.ChangeDirectoryBeforeFileOperation || Source.ChangeDirectoryBeforeListing)) {
										string sourcePath = Source.GetDirectoryName(item.FileInfo.FullName);
										// changeSourceDir is true when the source's current
										// directory already is the file's directory. Later calls
										// then use the bare file name instead of the full path.
										changeSourceDir = (sourcePath == _currentSourceDirectory);
										if (!changeSourceDir) {
											if ((Source.ChangeDirectoryBeforeFileOperation)) {
												_currentSourceDirectory = sourcePath;
												if (_currentSourceDirectory.Length > 0) {
													Source.SetCurrentDirectory(_currentSourceDirectory);
												}
												changeSourceDir = true;
											}
										}
									}

									// A same-file-system move renames in place, so no destination
									// directory change is needed.
									if (!Context.Options.SameFileSystemMove) {
										if ((Destination.ChangeDirectoryBeforeFileOperation || Destination.ChangeDirectoryBeforeListing)) {
											string destPath = Destination.GetDirectoryName(currentDestPath);
											changeDestDir = (destPath == _currentDestDirectory);
											if (!changeDestDir) {
												if ((Destination.ChangeDirectoryBeforeFileOperation)) {
													_currentDestDirectory = destPath;
													if (_currentDestDirectory.Length > 0) {
														Destination.SetCurrentDirectory(_currentDestDirectory);
													}
													changeDestDir = true;
												}
											}
										}
									}

									bool overwrite;
									if (destFileInfo == null) {
										// No destination info means a fresh file. The placeholder
										// carries the source length so that progress totals are
										// meaningful.
										destFileInfo = Destination.CreateFileInfo(currentDestPath, FileAttributes.Normal, item.FileInfo.Length, DefaultFileDateTime);
										overwrite = false;
									}
									else {
										overwrite = true;
									}

									if ((!Context.Options.SyncMode) || (!RaiseSyncApplyingChange(SyncChangeType.Create, Source, Destination, item.FileInfo, destFileInfo))) {
										if (!Context.Options.SameFileSystemMove) {
											long numOfCopiedBytes;
											// When resuming, the bytes already present at the
											// destination are credited to the statistics first.
											// The copy then starts from the destination length on
											// both sides. For example, a 1000-byte source with 400
											// bytes at the destination copies the last 600 bytes.
											if (nextAction == TransferConfirmNextActions.ResumeFileTransfer) {
												SourceOwner.LastTransferStatistics._totalBytesTransferred += destFileInfo.Length;
												if (SourceOwner != DestinationOwner) {
													DestinationOwner.LastTransferStatistics._totalBytesTransferred += destFileInfo.Length;
												}
												numOfCopiedBytes = Source.CopyTo(item.FileInfo, Destination, destFileInfo, destFileInfo.Length, destFileInfo.Length);
											}
											else {
												numOfCopiedBytes = Source.CopyTo(item.FileInfo, Destination, destFileInfo);
											}

											// A result of -1 means a progress handler skipped the
											// file. It falls through to the skipped counters
											// instead of returning here.
											if (numOfCopiedBytes != -1) {
												if (Context.Options.SyncMode) {
													RaiseSyncAppliedChange(SyncChangeType.Create, Source, Destination, item.FileInfo, destFileInfo);
												}

												if (Context.Options.SetFileDateTime) {
													// The write time is set only when at least one side
													// is not disk-compatible; disk-to-disk copies skip
													// this call.
													if (!(Source is IDiskCompatibleFileSystem) || !(Destination is IDiskCompatibleFileSystem)) {
														try {
															Destination.SetLastWriteTime(changeDestDir ? destFileInfo.Name : destFileInfo.FullName, item.FileInfo.LastWriteTime);
														}
														catch {
															if (Context.Options.FailedOnSetFileDateTimeError) {
																throw;
															}

															// After the first failure to set a time, which is
															// tolerated, setting file times is turned off for
															// the rest of the transfer, so it is not retried on
															// every file.
															Context.Options.SetFileDateTime = false;
														}
													}
												}

												SourceOwner.LastTransferStatistics._totalBytesTransferred += numOfCopiedBytes;
												SourceOwner.LastTransferStatistics._filesTransferred++;
												if (SourceOwner != DestinationOwner) {
													DestinationOwner.LastTransferStatistics._totalBytesTransferred += numOfCopiedBytes;
													DestinationOwner.LastTransferStatistics._filesTransferred++;
												}

												if (Context.Options.MoveFiles) {
													FileSystemProgressEventArgs args = new FileSystemProgressEventArgs(SourceOwner._asyncState, TransferState.DeletingFile, 0, 0, Source, item.FileInfo.FullName, item.FileInfo, Destination, currentDestPath, null, null, 0, 0, item.FileInfo.Length, null, false);
													SourceOwner.OnProgress(args);
													if (!args.Skip) {
														try {
															Source.DeleteFile(changeSourceDir ? item.FileInfo.Name : item.FileInfo.FullName);
														}
														catch {
															// A failed delete of a read-only disk file is
															// retried once after clearing its attributes. Any
															// other delete failure is ignored, so the copy still
															// counts as done.
															IDiskCompatibleFileSystem dfs = Source as IDiskCompatibleFileSystem;
															if ((dfs != null) && (item.FileInfo.Attributes & FileAttributes.ReadOnly) != 0) {
																dfs.SetFileAttributes(item.FileInfo, FileAttributes.Normal);
																Source.DeleteFile(changeSourceDir ? item.FileInfo.Name : item.FileInfo.FullName);
															}
														}

														// The parent's child count drops as each moved file
														// goes. When it reaches zero, the now empty source
														// directory is removed.
														if (item.Parent != null) {
															lock (item.Parent) {
																item.Parent.ChildCount--;
																DeleteEmptyDirectory(item.Parent);
															}
														}
													}
												}

												return true;
											}
										}
										else {
											FileSystemProgressEventArgs args = new FileSystemProgressEventArgs(SourceOwner._asyncState, TransferState.StartMovingItem, 0, 0, Source, item.FileInfo.FullName, item.FileInfo, Destination, currentDestPath, null, null, 0, 0, item.FileInfo.Length, null, false);
											SourceOwner.OnProgress(args);
											if (!args.Skip) {
												// With OverwriteAll the destination was never
												// queried, so its existence is checked here, just
												// before the rename.
												if (Context.Options.FileExistsResolveAction == FileExistsResolveAction.OverwriteAll) {
													overwrite = Destination.FileExists(currentDestPath) || Destination.DirectoryExists(currentDestPath);
												}
												if (overwrite) {
													if (item.FileInfo.IsDirectory) {
														// Deletes the destination path cached in
														// destFileInfo. When the existence check above found
														// the target under OverwriteAll, destFileInfo has
														// not been looked up, so this relies on the lookup
														// done on an earlier pass.
														Destination.DeleteDirectory(destFileInfo.FullName, true);
													}
													else {
														Destination.DeleteFile(destFileInfo.FullName);
													}
												}

												// A move within one file system is a rename; no data
												// is copied.
												Source.Rename(item.FileInfo.FullName, currentDestPath);

												if (item.Parent != null) {
													lock (item.Parent) {
														item.Parent.ChildCount--;
														if (Context.Options.DeleteEmptyDirectories) {
															DeleteEmptyDirectory(item.Parent);
														}
													}
												}

												SourceOwner.LastTransferStatistics._totalBytesTransferred += item.FileInfo.Length;
												SourceOwner.LastTransferStatistics._filesTransferred++;

												args = new FileSystemProgressEventArgs(SourceOwner._asyncState, TransferState.ItemMoved, 0, 0, Source, item.FileInfo.FullName, item.FileInfo, Destination, currentDestPath, null, null, 0, 0, item.FileInfo.Length, null, false);
												SourceOwner.OnProgress(args);

												return true;
											}
										}
									}
								}

								// Control reaches here when the file was skipped by the conflict
								// rules, a sync handler or a progress handler. Each of those
								// counts as skipped.
								SourceOwner.LastTransferStatistics._totalBytesSkipped += item.FileInfo.Length;
								SourceOwner.LastTransferStatistics._filesSkipped++;
								if (SourceOwner != DestinationOwner) {
									DestinationOwner.LastTransferStatistics._filesSkipped++;
									DestinationOwner.LastTransferStatistics._totalBytesSkipped += item.FileInfo.Length;
								}

								break;
							}
							catch (Exception ex) {
								XTrace.WriteLine(null, Source, TraceEventType.Verbose, 0, string.Format("Error while transfer file '{0}': {1}", currentDestPath, ex.Message), "FileSystem");

								// A FileOperationException, such as a cancel or an explicit Cancel
								// from a handler, is not offered again for retry. It goes straight
								// to the outer handler.
								FileOperationException fileOperationException = ex as FileOperationException;
								if (fileOperationException != null) {
									throw;
								}

								string msg = string.Format("Unable to transfer file '{0}'.", currentDestPath);
								TransferConfirmEventArgs confirmEventArgs = new TransferConfirmEventArgs(msg, Source, item.FileInfo, Destination, (destFileInfo ?? Destination.CreateFileInfo(currentDestPath, FileAttributes.Normal, item.FileInfo.Length, DefaultFileDateTime)),  TransferConfirmNextActions.Cancel, (TransferConfirmNextActions.Rename | TransferConfirmNextActions.Retry | TransferConfirmNextActions.Skip | TransferConfirmNextActions.Cancel), ex, TransferConfirmReason.FileTransferFailed);
								Source.OnTransferConfirm(Source, confirmEventArgs);
								if (SourceOwner != DestinationOwner) {
									Destination.OnTransferConfirm(Destination, confirmEventArgs);
								}

								if (confirmEventArgs.NextAction == TransferConfirmNextActions.Retry) {
									force = true;
									continue;
								}
								else if (confirmEventArgs.NextAction == TransferConfirmNextActions.Rename) {
									// A rooted new name replaces the whole destination path. A
									// relative one is placed in the same directory and looked up,
									// so the next pass knows whether it overwrites.
									if (Destination.IsPathRooted(confirmEventArgs.NewName)) {
										currentDestPath = confirmEventArgs.NewName;
									}
									else {
										string tmpDestDirPath;
										string tmpDestDirName;
										FileSystemPath.SplitPath(currentDestPath, out tmpDestDirPath, out tmpDestDirName);
										currentDestPath = Destination.CombinePath(tmpDestDirPath, confirmEventArgs.NewName);
										destFileInfo = Destination.GetFileInfo(currentDestPath);
									}
									force = true;
									continue;
								}
								else if (confirmEventArgs.NextAction == TransferConfirmNextActions.Cancel) {
									throw new FileOperationException(msg, ex, FileOperationExceptionStatus.TransferFailed);
								}
								else {
									SourceOwner.LastTransferStatistics._totalBytesSkipped += item.FileInfo.Length;
									SourceOwner.LastTransferStatistics._filesSkipped++;
									if (SourceOwner != DestinationOwner) {
										DestinationOwner.LastTransferStatistics._filesSkipped++;
										DestinationOwner.LastTransferStatistics._totalBytesSkipped += item.FileInfo.Length;
									}
								}

								break;
							}
						}
					}
				}
				catch (Exception ex) {
					XTrace.WriteLine(null, this, TraceEventType.Verbose, 0, "Error: " + ex.Message, "FileSystem");
					// A synchronous run, with Index -1, lets errors reach the TransferFiles
					// caller. Worker threads record the error and stop.
					if (Index == -1) {
						throw;
					}

					FileOperationException fileOperationException = ex as FileOperationException;
					// A cancellation on a worker thread returns true, so Run goes on to check its
					// loop condition.
					if ((fileOperationException == null) || (fileOperationException.Status != FileOperationExceptionStatus.OperationCancelled)) {
						_error = ex;
						return false;
					}
				}

				return true;
			}

			/// <summary>
			/// Removes a source directory once all of its children have been moved, then walks up
			/// the parents. Deletion failures are ignored, so a directory that still has unlisted
			/// content stays in place.
			/// </summary>
			private void DeleteEmptyDirectory(TransferItem item) {
				if (item.ChildCount <= 0) {
					if ((Source.ChangeDirectoryBeforeFileOperation || Source.ChangeDirectoryBeforeListing)) {
						string path = Source.GetDirectoryName(item.FileInfo.FullName);
						if (path != _currentSourceDirectory) {
							_currentSourceDirectory = path;
							if (_currentSourceDirectory.Length > 0) {
								Source.SetCurrentDirectory(_currentSourceDirectory);
							}
						}

						try {
							Source.DeleteDirectory(item.FileInfo.Name);
							if (item.Parent != null) {
								// After this directory is deleted, the parent has one child fewer;
								// the removal carries on up the tree while counts reach zero.
								item.Parent.ChildCount--;
								DeleteEmptyDirectory(item.Parent);
							}
						}
						catch {
						}
					}
					else {
						try {
							Source.DeleteDirectory(item.FileInfo.FullName);
							if (item.Parent != null) {
								item.Parent.ChildCount--;
								DeleteEmptyDirectory(item.Parent);
							}
						}
						catch {
						}
					}
				}
			}
		}

		private enum LoopState {
			None = 0,
			Running = 1,
			Cancelling = 2,
		}

		private enum TransferThreadState {
			Running = 0,
			Idle = 1,
			Paused = 2,
			Stopping = 3,
			Aborted = 4,
		}

		/// <summary>
		/// Transfers files from an instance of a <see cref="FileSystem"/> class to another one.
		/// </summary>
        /// <param name="sourceFileSystem">The <see cref="FileSystem"/> instance on which to get the files to be transferred.</param>
        /// <param name="sourceDirectoryPath">The directory for files to get transferred.</param>
        /// <param name="sourceFilesToTransfer">An array of <see cref="IFileInfo"/> objects containing the list of files to be transferred in the specified directory or null.</param>
        /// <param name="destinationFileSystem">The destination <see cref="FileSystem"/> instance on which the files will be stored at the end.</param>
        /// <param name="destinationDirectoryPath">The target directory path.</param>
        /// <param name="options">A <see cref="TransferOptions"/> object containing transfer options.</param>
		public static void TransferFiles(FileSystem sourceFileSystem, string sourceDirectoryPath, IFileInfo[] sourceFilesToTransfer, FileSystem destinationFileSystem, string destinationDirectoryPath, TransferOptions options) {
			TransferFiles(sourceFileSystem, sourceDirectoryPath, sourceFilesToTransfer, destinationFileSystem, destinationDirectoryPath, options, 0, false);
		}

		/// <summary>
		/// Transfers files from an instance of a <see cref="FileSystem"/> class to another one.
		/// </summary>
		/// <param name="sourceFileSystem">The <see cref="FileSystem"/> instance on which to get the files to be transferred.</param>
		/// <param name="sourceDirectoryPath">The directory for files to get transferred.</param>
		/// <param name="sourceFilesToTransfer">An array of strings containing the list of files to be transferred in the specified directory or null.</param>
		/// <param name="destinationFileSystem">The destination <see cref="FileSystem"/> instance on which the files will be stored at the end.</param>
		/// <param name="destinationDirectoryPath">The target directory path.</param>
		/// <param name="options">A <see cref="TransferOptions"/> object containing transfer options.</param>
		/// <param name="threads">The number of the threads to be used while file transfer.</param>
		/// <param name="waitForThreads">true to wait for all transfer threads to finish; otherwise false.</param>
		/// <returns>An array of <see cref="SourceDestinationFileSystemsPair"/> objects containing the file system instances used by the transfer threads.</returns>
		public static SourceDestinationFileSystemsPair[] TransferFiles(FileSystem sourceFileSystem, string sourceDirectoryPath, string[] sourceFilesToTransfer, FileSystem destinationFileSystem, string destinationDirectoryPath, TransferOptions options, int threads, bool waitForThreads) {
			return TransferFilesCore(sourceFileSystem, sourceDirectoryPath, null, sourceFilesToTransfer, destinationFileSystem, destinationDirectoryPath, options, threads, waitForThreads);
		}
		
		/// <summary>
		/// Transfers files from an instance of a <see cref="FileSystem"/> class to another one.
		/// </summary>
		/// <param name="sourceFileSystem">The <see cref="FileSystem"/> instance on which to get the files to be transferred.</param>
		/// <param name="sourceDirectoryPath">The directory for files to get transferred.</param>
		/// <param name="sourceFilesToTransfer">An array of <see cref="IFileInfo"/> objects containing the list of files to be transferred in the specified directory or null.</param>
		/// <param name="destinationFileSystem">The destination <see cref="FileSystem"/> instance on which the files will be stored at the end.</param>
		/// <param name="destinationDirectoryPath">The target directory path.</param>
		/// <param name="options">A <see cref="TransferOptions"/> object containing transfer options.</param>
		/// <param name="threads">The number of the threads to be used while file transfer.</param>
		/// <param name="waitForThreads">true to wait for all transfer threads to finish; otherwise false.</param>
		/// <returns>An array of <see cref="SourceDestinationFileSystemsPair"/> objects containing the file system instances used by the transfer threads.</returns>
		public static SourceDestinationFileSystemsPair[] TransferFiles(FileSystem sourceFileSystem, string sourceDirectoryPath, IFileInfo[] sourceFilesToTransfer, FileSystem destinationFileSystem, string destinationDirectoryPath, TransferOptions options, int threads, bool waitForThreads) {
			return TransferFilesCore(sourceFileSystem, sourceDirectoryPath, sourceFilesToTransfer, null, destinationFileSystem, destinationDirectoryPath, options, threads, waitForThreads);
		}

		private static void ExtractMaskFromPath(ref string sourceDirectoryPath, TransferOptions options) {
			if (sourceDirectoryPath.IndexOfAny(FileSystemPath.WildcardChars) != -1) {
    			string dirName;
    			string nextDirName;
                FileSystemPath.SplitPath(sourceDirectoryPath, out dirName, out nextDirName);
                sourceDirectoryPath = dirName;

				if (nextDirName != "*" && nextDirName != "*.*") {
					if (options.SearchCondition == null) {
						options.SearchCondition = new NameSearchCondition(nextDirName);
					}
					else if (options.SearchConditionCombinedWithMasksInSourcePath) {
						options.SearchCondition = new AndSearchCondition(options.SearchCondition, new NameSearchCondition(nextDirName));
					}
					else {
						options.SearchCondition = new OrSearchCondition(options.SearchCondition, new NameSearchCondition(nextDirName));
					}
				}
			}
		}

		/// <summary>
		/// Shared body of TransferFiles. It validates and normalizes the paths, connects when
		/// needed, queues the items, then either processes them on the calling thread (threads ==
		/// 0) or starts worker threads. It changes options in place: the search condition, the move
		/// flags and, on errors, SetFileDateTime.
		/// </summary>
		private static SourceDestinationFileSystemsPair[] TransferFilesCore(FileSystem sourceFileSystem, string sourceDirectoryPath, IFileInfo[] sourceFilesToTransfer, string[] sourceFilesToTransferString, FileSystem destinationFileSystem, string destinationDirectoryPath, TransferOptions options, int threads, bool waitForThreads) {
			if (sourceFileSystem == null) {
				throw new ArgumentNullException("sourceFileSystem");
			}

			if (destinationFileSystem == null) {
				throw new ArgumentNullException("destinationFileSystem");
			}

			if (options == null) {
				throw new ArgumentNullException("options");
			}

			sourceFileSystem.ValidatePathCanBeEmpty(sourceDirectoryPath, "sourceDirectoryPath");
			destinationFileSystem.ValidatePathCanBeEmpty(destinationDirectoryPath, "destinationDirectoryPath");
			
			// Only the transfer counters are reset here; the totals are filled in once the queue
			// is built.
			sourceFileSystem.LastTransferStatistics._filesTransferred = 0;
			sourceFileSystem.LastTransferStatistics._totalBytesTransferred = 0;
			sourceFileSystem.LastTransferStatistics._filesSkipped = 0;
			sourceFileSystem.LastTransferStatistics._totalBytesSkipped = 0;
			destinationFileSystem.LastTransferStatistics._filesTransferred = 0;
			destinationFileSystem.LastTransferStatistics._totalBytesTransferred = 0;
			destinationFileSystem.LastTransferStatistics._filesSkipped = 0;
			destinationFileSystem.LastTransferStatistics._totalBytesSkipped = 0;
			
			ExtractMaskFromPath(ref sourceDirectoryPath, options);

			// A move within one instance becomes a rename. With no filter, or a match-all name
			// filter, directories are renamed whole without listing them.
			options.SameFileSystemMove = (sourceFileSystem == destinationFileSystem && options.MoveFiles);
			NameSearchCondition nameSearchCondition;
			options.MoveWithoutListing = (options.SameFileSystemMove && (options.SearchCondition == null || (nameSearchCondition = options.SearchCondition as NameSearchCondition) != null && nameSearchCondition.IsMatchAll()));

			DiskFileSystem sourceDiskFileSystem = sourceFileSystem as DiskFileSystem;
			DiskFileSystem destDiskFileSystem = destinationFileSystem as DiskFileSystem;
			if (sourceDiskFileSystem != null) {
				// Disk paths are made absolute with Path.GetFullPath, which resolves them against
				// the process's current directory.
				sourceDirectoryPath = (sourceDirectoryPath.Trim().Length == 0 ? (sourceDiskFileSystem.GetCurrentDirectory()) : (Path.GetFullPath(sourceDirectoryPath)));
			}

			if (destDiskFileSystem != null) {
				destinationDirectoryPath = (destinationDirectoryPath.Trim().Length == 0 ? (destDiskFileSystem.GetCurrentDirectory()) : (Path.GetFullPath(destinationDirectoryPath)));
			}
			// When this call opens the connection, it also closes it, and it then skips restoring
			// the working directory on that session.
			bool sourceConnected = ConnectIfNeeded(sourceFileSystem, options.SrcConnectionParameters, options.SrcAuthenticationParameters);
			string curSourceDir = null;
			if ((sourceFileSystem.ChangeDirectoryBeforeFileOperation || sourceFileSystem.ChangeDirectoryBeforeListing)) {
				curSourceDir = sourceFileSystem.GetCurrentDirectory();
			}
			if (sourceDirectoryPath.Trim().Length == 0) {
				if (curSourceDir == null) {
					curSourceDir = sourceFileSystem.GetCurrentDirectory();
				}
				sourceDirectoryPath = curSourceDir;
			}
			else if (!sourceFileSystem.IsPathRooted(sourceDirectoryPath)) {
				if (curSourceDir == null) {
					curSourceDir = sourceFileSystem.GetCurrentDirectory();
				}
				sourceDirectoryPath = sourceFileSystem.CombinePath(curSourceDir, sourceDirectoryPath);
			}

			bool destConnected = ConnectIfNeeded(destinationFileSystem, options.DestConnectionParameters, options.DestAuthenticationParameters);
			string curDestDir = null;
			if ((destinationFileSystem.ChangeDirectoryBeforeFileOperation || destinationFileSystem.ChangeDirectoryBeforeListing)) {
				curDestDir = destinationFileSystem.GetCurrentDirectory();
			}
			if (destinationDirectoryPath.Trim().Length == 0) {
				if (curDestDir == null) {
					curDestDir = destinationFileSystem.GetCurrentDirectory();
				}
				destinationDirectoryPath = curDestDir;
			}
			else if (!destinationFileSystem.IsPathRooted(destinationDirectoryPath)) {
				if (curDestDir == null) {
					curDestDir = destinationFileSystem.GetCurrentDirectory();
				}
				destinationDirectoryPath = destinationFileSystem.CombinePath(curDestDir, destinationDirectoryPath);
			}

			TransferContext ctx = new TransferContext();
			ctx.Items = new List<TransferItem>();
			ctx.ThreadCount = threads;
			ctx.Options = options;

			sourceFileSystem.BeginLoop(BeginLoopType.Copy);
			// One instance on both sides enters one loop, as the end of the transfer ends one.
			if (destinationFileSystem != sourceFileSystem) {
				destinationFileSystem.BeginLoop(BeginLoopType.Store);
			}

			bool hasCreatedThreads = false;

			try {
				if (sourceFilesToTransferString != null) {
					sourceFilesToTransfer = new IFileInfo[sourceFilesToTransferString.Length];
					// Names given as strings are resolved against the source directory, and a
					// missing entry fails the whole call before anything is queued. Null or empty
					// entries stay null and are skipped below.
					for (int fileNameIdx = 0; fileNameIdx < sourceFilesToTransferString.Length; fileNameIdx++) {
						string sourceFilesToTransferFileName = sourceFilesToTransferString[fileNameIdx];
						if (!string.IsNullOrEmpty(sourceFilesToTransferFileName)) {
							if (!sourceFileSystem.IsPathRooted(sourceFilesToTransferFileName)) {
								sourceFilesToTransferFileName = sourceFileSystem.CombinePath(sourceDirectoryPath, sourceFilesToTransferFileName);
							}
							IFileInfo sourceFilesToTransferFileInfo = sourceFileSystem.GetFileInfo(sourceFilesToTransferFileName);
							if (sourceFilesToTransferFileInfo == null) {
								throw new FileOperationException(string.Format("File or directory '{0}' not found", sourceFilesToTransferFileName), FileOperationExceptionStatus.FileOrDirectoryNotFound);
							}
							sourceFilesToTransfer[fileNameIdx] = sourceFilesToTransferFileInfo;
						}
					}
				}
				if (sourceFilesToTransfer != null && sourceFilesToTransfer.Length > 0) {
					// A trailing separator is removed, so the containment check below can append
					// each separator itself.
					var lastIdx = sourceDirectoryPath.Length;
					var lastChar = lastIdx > 0 ? sourceDirectoryPath[lastIdx - 1] : '\0';
					var validateFilePath = lastChar == '/' || lastChar == '\\'
						? sourceDirectoryPath.Substring(0, lastIdx - 1)
						: sourceDirectoryPath;
					for (int i = 0; i < sourceFilesToTransfer.Length; i++) {
						var sourceFilesToTransferFileInfo = sourceFilesToTransfer[i];
						if (sourceFilesToTransferFileInfo == null)
							continue;
						if (destinationFileSystem.CancellationRequested() || sourceFileSystem.CancellationRequested()) {
							throw new FileOperationException("The operation was cancelled.", FileOperationExceptionStatus.OperationCancelled);
						}

						if (sourceFileSystem.IsPathRooted(sourceFilesToTransferFileInfo.FullName)) {
							bool isValid = false;
							foreach (char dirSep in sourceFileSystem.DirectorySeparators)
								if (sourceFilesToTransferFileInfo.FullName.IndexOf(validateFilePath + dirSep, 0, StringComparison.InvariantCultureIgnoreCase) != -1) {
									isValid = true;
									break;
								}
							if (!isValid)
								throw new ArgumentException(string.Format("File or directory '{0}' is invalid, it must be under '{1}'", sourceFilesToTransferFileInfo.FullName, sourceDirectoryPath), "sourceFilesToTransferFileInfo");
						}

						TransferItem child = ctx.AddItem(sourceFileSystem, destinationFileSystem, ref sourceFilesToTransferFileInfo, null, true);
						if ((child != null) && (sourceFilesToTransferFileInfo.IsDirectory) && (options.BuildDirectoryTreeBeforeTransfer) && !options.MoveWithoutListing) {
							BuildDirectoryTree(sourceFileSystem, destinationFileSystem, child, sourceFilesToTransferFileInfo.FullName, ctx);
						}
					}
				}
				else {
					BuildDirectoryTree(sourceFileSystem, destinationFileSystem, null, sourceDirectoryPath, ctx);
				}

				FileSystemProgressEventArgs progressArgs = new FileSystemProgressEventArgs(sourceFileSystem._asyncState, TransferState.DirectoryStructureBuilt, 0, 0, sourceFileSystem, sourceDirectoryPath, null, destinationFileSystem, destinationDirectoryPath, null, null, 0, 0, 0, null, false);
				sourceFileSystem.OnProgress(progressArgs);
				if (destinationFileSystem != sourceFileSystem) {
					destinationFileSystem.OnProgress(progressArgs);
				}

				// A Skip at the structure-built event aborts before any file moves. The finally
				// block still restores state and ends the loops.
				if (progressArgs.Skip) {
					return null;
				}

				// Totals are known only when the full tree was listed up front; otherwise they
				// stay zero.
				if (options.BuildDirectoryTreeBeforeTransfer) {
					sourceFileSystem.LastTransferStatistics._totalBytes = ctx.TotalBytes;
					sourceFileSystem.LastTransferStatistics._totalFiles = ctx.TotalFiles;
					destinationFileSystem.LastTransferStatistics._totalBytes = ctx.TotalBytes;
					destinationFileSystem.LastTransferStatistics._totalFiles = ctx.TotalFiles;
				}
				else {
					sourceFileSystem.LastTransferStatistics._totalBytes = 0;
					sourceFileSystem.LastTransferStatistics._totalFiles = 0;
					destinationFileSystem.LastTransferStatistics._totalBytes = 0;
					destinationFileSystem.LastTransferStatistics._totalFiles = 0;
				}

				if ((sourceFileSystem.ChangeDirectoryBeforeListing)) {
					sourceFileSystem.SetCurrentDirectory(sourceDirectoryPath);
				}

				// The destination root is created up front, on the same file system too, because
				// only top-level items given by the caller create the directories above them.
				if ((destinationDirectoryPath.Length > 0) && (!destinationFileSystem.DirectoryExists(destinationDirectoryPath))) {
					FileSystemProgressEventArgs args = new FileSystemProgressEventArgs(destinationFileSystem._asyncState, TransferState.CreatingDirectory, 0, 0, sourceFileSystem, sourceDirectoryPath, null, destinationFileSystem, destinationDirectoryPath, null, null, 0, 0, 0, null, false);
					destinationFileSystem.OnProgress(args);
					if (!args.Skip) {
						destinationFileSystem.CreateDirectory(destinationDirectoryPath);
					}
				}

				// A trailing separator is ensured on both bases so that
				// Substring(SourceBasePath.Length) in ProcessItem yields a relative path.
				if (sourceDirectoryPath.Length > 0) {
					char lastChar = sourceDirectoryPath[sourceDirectoryPath.Length - 1];
					if (lastChar != '/' && lastChar != '\\') {
						sourceDirectoryPath = sourceDirectoryPath + sourceFileSystem.DirectorySeparators[0];
					}
				}

				if (destinationDirectoryPath.Length > 0) {
					char lastChar = destinationDirectoryPath[destinationDirectoryPath.Length - 1];
					if (lastChar != '/' && lastChar != '\\') {
						destinationDirectoryPath = destinationDirectoryPath + destinationFileSystem.DirectorySeparators[0];
					}
				}

				ctx.SourceBasePath = sourceDirectoryPath;
				ctx.DestinationBasePath = destinationDirectoryPath;
				ctx.OriginalSourceDirectory = sourceConnected ? null : curSourceDir;
				ctx.OriginalDestinationDirectory = destConnected ? null : curDestDir;
				ctx.StartTicks = Environment.TickCount;
				
				// With zero threads, items run in order on the calling thread. Directories
				// expanded during the loop append to ctx.Items, and the loop re-reads Count, so
				// they are processed too.
				if (threads == 0) {
					TransferWorker thread = new TransferWorker();
					thread.Index = -1;
					thread.Context = ctx;
					thread.Source = sourceFileSystem;
					thread.Destination = destinationFileSystem;
					thread.SourceOwner = sourceFileSystem;
					thread.DestinationOwner = destinationFileSystem;

					for (int i = 0; i < ctx.Items.Count; i++) {
						if ((destinationFileSystem.CancellationRequested()) || (sourceFileSystem.CancellationRequested())) {
							throw new FileOperationException("The operation was cancelled.", FileOperationExceptionStatus.OperationCancelled);
						}

						TransferItem item = ctx.Items[i];
						thread.ProcessItem(item);
					}
					return null;
				}
				else {
					sourceFileSystem._threadState = TransferThreadState.Running;
					SourceDestinationFileSystemsPair[] fileSystems = new SourceDestinationFileSystemsPair[threads];
					for (int i = 0; i < threads; i++) {
						TransferWorker thread = new TransferWorker();
						thread.Index = i;
						thread.Context = ctx;
						// The first worker reuses the caller's instances. The others get fresh
						// clones that always disconnect when they finish, so each thread has its
						// own connection.
						if (i == 0) {
							thread.Source = sourceFileSystem;
							thread.Destination = destinationFileSystem;
							thread.DisconnectSource = sourceConnected;
							thread.DisconnectDestination = destConnected;
						}
						else {
							FileSystem fsSource = (FileSystem) sourceFileSystem.CreateInstance();
							fsSource.ThreadId = i;
							FileSystem fsDest = (FileSystem) destinationFileSystem.CreateInstance();
							fsDest.ThreadId = i;
							thread.Source = fsSource;
							thread.Destination = fsDest;
							thread.DisconnectSource = true;
							thread.DisconnectDestination = true;
						}
						// Events and statistics are routed to the owners, the caller's instances,
						// whichever clone does the work.
						thread.SourceOwner = sourceFileSystem;
						thread.DestinationOwner = destinationFileSystem;
						
						Thread sourceThread = new Thread(thread.Run);
						fileSystems[i] = new SourceDestinationFileSystemsPair(thread.Source, thread.Destination);
						sourceThread.Start();
						// Once any thread has started, cleanup passes to the last finishing
						// worker, and the finally block below must not end the loops or
						// disconnect.
						hasCreatedThreads = true;
					}

					if (waitForThreads) {
						ctx.CompletedEvent.WaitOne();
					}

					return fileSystems;
				}
			}
			finally {
				// Without worker threads, whether the run was synchronous, skipped or failed,
				// cleanup happens here: directories are restored, self-opened connections closed,
				// loops ended and timing recorded.
				if (!hasCreatedThreads) {
					if (!sourceConnected) {
						if (sourceFileSystem.ChangeDirectoryBeforeFileOperation || sourceFileSystem.ChangeDirectoryBeforeListing) {
							try {
								sourceFileSystem.SetCurrentDirectory(curSourceDir);
							}
							catch {
							}
						}
					}

					IRemoteFileSystem rfs = sourceFileSystem as IRemoteFileSystem;
					// rfs is dereferenced only when this call opened the connection, and that is
					// possible only for a remote file system.
					if (sourceConnected && rfs.IsConnected) {
						rfs.Disconnect();
					}

					sourceFileSystem.EndLoop();
					if (destinationFileSystem != sourceFileSystem) {
						if (!destConnected) {
							if (destinationFileSystem.ChangeDirectoryBeforeFileOperation || destinationFileSystem.ChangeDirectoryBeforeListing) {
								try {
									destinationFileSystem.SetCurrentDirectory(curDestDir);
								}
								catch {
								}
							}
						}

						IRemoteFileSystem rfsDest = destinationFileSystem as IRemoteFileSystem;
						if (destConnected && rfsDest.IsConnected) {
							rfsDest.Disconnect();
						}

						destinationFileSystem.EndLoop();
					}

					int ticks = Environment.TickCount - ctx.StartTicks;
					sourceFileSystem.LastTransferStatistics._elapsedTicks = destinationFileSystem.LastTransferStatistics._elapsedTicks = ticks;
					sourceFileSystem.LastTransferStatistics._bytesPerSecond = destinationFileSystem.LastTransferStatistics._bytesPerSecond = (ticks > 0) ? (int) (sourceFileSystem.LastTransferStatistics._totalBytesTransferred * 1000 / ticks) : 0;
				}
			}
		}
		#endregion
		#endregion
	}
}


namespace Quatezo.Net
{
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Security.Authentication;
    using Quatezo.Diagnostics;
    using Quatezo.IO;

    using System;

    /// <summary>
    /// Ftp allows you to transfer files and directories directly from your application.
    /// </summary>
    public partial class Ftp
    {
        #region Events

        /// <summary>
        /// Occurs after a BeginUploadFiles call has been completed.
        /// </summary>
        [Description( "Occurs after a BeginUploadFiles call has been completed.")]
        public event EventHandler<AsyncMethodCompletedEventArgs> UploadFilesCompleted
        {
            add { n += value; }
            remove { n -= value; }
        }

        /// <summary>
        /// Raises the UploadFilesCompleted event.
        /// </summary>
        /// <param name="asyncResult">The async result.</param>
        protected virtual void OnUploadFilesCompleted(IAsyncResult asyncResult)
        {
            // Nothing is built or invoked when no handler is subscribed. Each raise makes a new
            // AsyncMethodCompletedEventArgs around the same async result.
            if (n != null)
            {
                if (SynchronizingObject != null)
                {
                    // BeginInvoke queues the handler on the synchronizing object's thread and
                    // returns without waiting, so the worker that finished the transfer is not
                    // blocked by the handler. The array order of sender then event args must match
                    // the EventHandler signature, or the invoke fails at run time.
                    SynchronizingObject.BeginInvoke(n, new object[] {this, new AsyncMethodCompletedEventArgs(asyncResult)});
                    // Returning here keeps the handler from running a second time on the calling
                    // thread after it has been queued on the synchronizing object.
                    return;
                }

                // With no SynchronizingObject, the handler runs on whatever thread completes the
                // operation, which for the Begin methods is usually a background thread. Handlers
                // that touch UI must not count on being on the UI thread.
                n(this, new AsyncMethodCompletedEventArgs(asyncResult));
            }
        }

        /// <summary>
        /// Occurs after a BeginDownloadFiles call has been completed.
        /// </summary>
        [Description( "Occurs after a BeginDownloadFiles call has been completed.")]
        public event EventHandler<AsyncMethodCompletedEventArgs> DownloadFilesCompleted
        {
            add { o += value; }
            remove { o -= value; }
        }

        /// <summary>
        /// Raises the DownloadFilesCompleted event.
        /// </summary>
        /// <param name="asyncResult">The async result.</param>
        protected virtual void OnDownloadFilesCompleted(IAsyncResult asyncResult)
        {
            if (o != null)
            {
                if (SynchronizingObject != null)
                {
                    // Same marshalling rule as for uploads: queued, not awaited, and sender comes
                    // first in the argument array.
                    SynchronizingObject.BeginInvoke(o, new object[] {this, new AsyncMethodCompletedEventArgs(asyncResult)});
                    return;
                }

                // Runs on the completing thread when no SynchronizingObject is set.
                o(this, new AsyncMethodCompletedEventArgs(asyncResult));
            }
        }

        /// <summary>
        /// Occurs after a BeginMoveFiles call has been completed.
        /// </summary>
        [Description( "Occurs after a BeginMoveFiles call has been completed.")]
        public event EventHandler<AsyncMethodCompletedEventArgs> MoveFilesCompleted
        {
            add { p += value; }
            remove { p -= value; }
        }

        /// <summary>
        /// Raises the MoveFilesCompleted event.
        /// </summary>
        /// <param name="asyncResult">The async result.</param>
        protected virtual void OnMoveFilesCompleted(IAsyncResult asyncResult)
        {
            if (p != null)
            {
                if (SynchronizingObject != null)
                {
                    // Same marshalling rule as the other completion events: queued on the
                    // synchronizing object and not awaited.
                    SynchronizingObject.BeginInvoke(p, new object[] {this, new AsyncMethodCompletedEventArgs(asyncResult)});
                    return;
                }

                // Runs on the completing thread when no SynchronizingObject is set.
                p(this, new AsyncMethodCompletedEventArgs(asyncResult));
            }
        }

        #endregion

        #region Methods


		#region IRemoteFileSystem Members


		public void MoveFiles(string remoteDirectoryPath, string destinationRemoteDirectoryPath, bool recursive, FileExistsResolveAction fileExistsResolveAction, SymlinksResolveAction symlinksResolveAction)
		{
			// A true recursive flag maps to RecursionMode.All and false to RecursionMode.None. A
			// fresh options object is built here, so nothing the caller owns is changed.
			TransferOptions options = new TransferOptions(true, recursive ? RecursionMode.All : RecursionMode.None, true, (SearchCondition)null, fileExistsResolveAction, symlinksResolveAction, false);
			// The transfer only becomes a move once this flag is set. Leaving it out turns the
			// call into a copy that keeps the source files.
			options.MoveFiles = true;

			// Source and destination are both this client, so the move stays on one server. The
			// null is cast to IFileInfo[] because a bare null would match both the IFileInfo[] and
			// string[] overloads of TransferFiles and not compile. Passing 0 threads and false for
			// waiting picks the same path the other single-threaded overloads use.
			TransferFiles(this, remoteDirectoryPath, (IFileInfo[])null, this, destinationRemoteDirectoryPath, options, 0, false);
		}

		public void MoveFiles(string remoteDirectoryPath, string destinationRemoteDirectoryPath)
		{
			// A fresh options object is built, so setting the move flag below does not leak into
			// any caller's state.
			TransferOptions options = new TransferOptions();
			options.MoveFiles = true;

			TransferFiles(this, remoteDirectoryPath, (IFileInfo[])null, this, destinationRemoteDirectoryPath, options, 0, false);
		}

		public SourceDestinationFileSystemsPair[] MoveFiles(string remoteDirectoryPath, string destinationRemoteDirectoryPath, TransferOptions options, int threads, bool waitForThreads)
		{
			// This writes into the caller's own TransferOptions. The same instance stays in move
			// mode if it is later reused for an upload or download. A null options object throws
			// NullReferenceException here, before any transfer starts.
			options.MoveFiles = true;
			// The returned pairs come straight from TransferFiles. With several threads and
			// waitForThreads false, they may describe work that is still running.
			return TransferFiles(this, remoteDirectoryPath, (IFileInfo[])null, this, destinationRemoteDirectoryPath, options, threads, waitForThreads);
		}

		public SourceDestinationFileSystemsPair[] MoveFiles(string remoteDirectoryPath, IFileInfo[] remoteFilesToTransfer, string destinationRemoteDirectoryPath, TransferOptions options, int threads, bool waitForThreads)
		{
			// Changes the caller's TransferOptions instance, and throws NullReferenceException on
			// null options.
			options.MoveFiles = true;
			return TransferFiles(this, remoteDirectoryPath, remoteFilesToTransfer, this, destinationRemoteDirectoryPath, options, threads, waitForThreads);
		}

		public SourceDestinationFileSystemsPair[] MoveFiles(string remoteDirectoryPath, string[] remoteFilesToTransfer, string destinationRemoteDirectoryPath, TransferOptions options, int threads, bool waitForThreads)
		{
			// Changes the caller's TransferOptions instance, and throws NullReferenceException on
			// null options.
			options.MoveFiles = true;
			return TransferFiles(this, remoteDirectoryPath, remoteFilesToTransfer, this, destinationRemoteDirectoryPath, options, threads, waitForThreads);
		}

		public void MoveFiles(string remoteDirectoryPath, IFileInfo[] remoteFilesToTransfer, string destinationRemoteDirectoryPath, TransferOptions options)
		{
			// Changes the caller's TransferOptions instance. This overload passes no wait flag and
			// 0 threads and discards the result.
			options.MoveFiles = true;
			TransferFiles(this, remoteDirectoryPath, remoteFilesToTransfer, this, destinationRemoteDirectoryPath, options, 0, false);
		}

		public void MoveFiles(string remoteDirectoryPath, string[] remoteFilesToTransfer, string destinationRemoteDirectoryPath, TransferOptions options)
		{
			// Changes the caller's TransferOptions instance, as in the other overloads that take
			// options.
			options.MoveFiles = true;
			TransferFiles(this, remoteDirectoryPath, remoteFilesToTransfer, this, destinationRemoteDirectoryPath, options, 0, false);
		}

		#endregion

		#region Async Methods


		#region UploadFiles

		/// <summary>
		/// Initiates an asynchronous action to upload files from a local path to a remote directory.
		/// </summary>
		/// <param name="localPath">The local path of the file or directory.</param>
		/// <param name="remoteDirectoryPath">The remote directory path.</param>
		/// <param name="transferOptions">The TransferOptions instance.</param>
		/// <param name="callback">The AsyncCallback delegate.</param>
		/// <param name="state">The state of the async process.</param>
		/// <returns></returns>
		public IAsyncResult BeginUploadFiles(string localPath, string remoteDirectoryPath, TransferOptions transferOptions, AsyncCallback callback, object state)
		{
			// The arguments are packed in this order and tagged UploadFilesFromPath, and the
			// worker unpacks them by that tag. Changing the order or the tag breaks the call. The
			// completion event is raised only if the callback passed in raises it.
			return BeginInvokeMethod(callback, state, FtpMethodInfoStore.UploadFilesFromPath, new object[] {localPath, remoteDirectoryPath, transferOptions});
		}

		/// <summary>
		/// Initiates an asynchronous action to upload files from a local path to a remote directory.
		/// </summary>
		/// <param name="localPath">The local path of the file or directory.</param>
		/// <param name="remoteDirectoryPath">The remote directory path.</param>
		/// <param name="transferOptions">The TransferOptions instance.</param>
		/// <param name="state">The state of the async process.</param>
		/// <returns></returns>
        public IAsyncResult BeginUploadFiles(string localPath, string remoteDirectoryPath, TransferOptions transferOptions, object state)
        {
            // Passing OnUploadFilesCompleted as the AsyncCallback is what makes
            // UploadFilesCompleted fire. The overloads that take an explicit callback skip the
            // event unless that callback raises it.
            return BeginUploadFiles(localPath, remoteDirectoryPath, transferOptions, OnUploadFilesCompleted, state);
        }

		/// <summary>
		/// Initiates an asynchronous action to upload files from a local path to a remote directory.
		/// </summary>
		/// <param name="localPath">The local path of the file or directory.</param>
		/// <param name="remoteDirectoryPath">The remote directory path.</param>
		/// <param name="transferOptions">The TransferOptions instance.</param>
		/// <returns></returns>
        public IAsyncResult BeginUploadFiles(string localPath, string remoteDirectoryPath, TransferOptions transferOptions)
        {
            return BeginUploadFiles(localPath, remoteDirectoryPath, transferOptions, OnUploadFilesCompleted, null);
        }

		/// <summary>
		/// Initiates an asynchronous action to upload files from a local directory to a remote directory. This method only uploads files at the top level, not any
		/// sub directories of the local directory.
		/// </summary>
		/// <param name="localDirectoryPath">The local directory path of the file.</param>
		/// <param name="localFiles">The local files.</param>
		/// <param name="remoteDirectoryPath">The remote directory path.</param>
		/// <param name="transferOptions">The TransferOptions instance.</param>
		/// <param name="callback">The AsyncCallback delegate.</param>
		/// <param name="state">The state of the async process.</param>
		/// <returns></returns>
		public IAsyncResult BeginUploadFiles(string localDirectoryPath, string[] localFiles, string remoteDirectoryPath, TransferOptions transferOptions, AsyncCallback callback, object state)
		{
			// The tag UploadFilesFromNames tells the worker that the second slot holds a string
			// array of names.
			return BeginInvokeMethod(callback, state, FtpMethodInfoStore.UploadFilesFromNames, new object[] {localDirectoryPath, localFiles, remoteDirectoryPath, transferOptions});
		}

		/// <summary>
		/// Initiates an asynchronous action to upload files from a local directory to a remote directory. This method only uploads files at the top level, not any
		/// sub directories of the local directory.
		/// </summary>
		/// <param name="localDirectoryPath">The local directory path of the file.</param>
		/// <param name="localFiles">The local files.</param>
		/// <param name="remoteDirectoryPath">The remote directory path.</param>
		/// <param name="transferOptions">The TransferOptions instance.</param>
		/// <param name="state">The state of the async process.</param>
		/// <returns></returns>
        public IAsyncResult BeginUploadFiles(string localDirectoryPath, string[] localFiles, string remoteDirectoryPath, TransferOptions transferOptions, object state)
        {
            return BeginUploadFiles(localDirectoryPath, localFiles, remoteDirectoryPath, transferOptions, OnUploadFilesCompleted, state);
        }

		/// <summary>
		/// Initiates an asynchronous action to upload files from a local directory to a remote directory. This method only uploads files at the top level, not any
		/// sub directories of the local directory.
		/// </summary>
		/// <param name="localDirectoryPath">The local directory path of the file.</param>
		/// <param name="localFiles">The local files.</param>
		/// <param name="remoteDirectoryPath">The remote directory path.</param>
		/// <param name="transferOptions">The TransferOptions instance.</param>
		/// <returns></returns>
        public IAsyncResult BeginUploadFiles(string localDirectoryPath, string[] localFiles, string remoteDirectoryPath, TransferOptions transferOptions)
        {
            return BeginUploadFiles(localDirectoryPath, localFiles, remoteDirectoryPath, transferOptions, OnUploadFilesCompleted, null);
        }

		/// <summary>
		/// Initiates an asynchronous action to upload files from a local directory to a remote directory. This method only uploads files at the top level, not any
		/// sub directories of the local directory.
		/// </summary>
		/// <param name="localDirectoryPath">The local directory path of the file.</param>
		/// <param name="localFiles">The local files.</param>
		/// <param name="remoteDirectoryPath">The remote directory path.</param>
		/// <param name="transferOptions">The TransferOptions instance.</param>
		/// <param name="callback">The AsyncCallback delegate.</param>
		/// <param name="state">The state of the async process.</param>
		/// <returns></returns>
		public IAsyncResult BeginUploadFiles(string localDirectoryPath, IFileInfo[] localFiles, string remoteDirectoryPath, TransferOptions transferOptions, AsyncCallback callback, object state)
		{
			// The tag UploadFilesFromInfos tells the worker that the second slot holds IFileInfo
			// objects instead of names.
			return BeginInvokeMethod(callback, state, FtpMethodInfoStore.UploadFilesFromInfos, new object[] {localDirectoryPath, localFiles, remoteDirectoryPath, transferOptions});
		}

		/// <summary>
		/// Initiates an asynchronous action to upload files from a local directory to a remote directory. This method only uploads files at the top level, not any
		/// sub directories of the local directory.
		/// </summary>
		/// <param name="localDirectoryPath">The local directory path of the file.</param>
		/// <param name="localFiles">The local files.</param>
		/// <param name="remoteDirectoryPath">The remote directory path.</param>
		/// <param name="transferOptions">The TransferOptions instance.</param>
		/// <param name="state">The state of the async process.</param>
		/// <returns></returns>
        public IAsyncResult BeginUploadFiles(string localDirectoryPath, IFileInfo[] localFiles, string remoteDirectoryPath, TransferOptions transferOptions, object state)
        {
            return BeginUploadFiles(localDirectoryPath, localFiles, remoteDirectoryPath, transferOptions, OnUploadFilesCompleted, state);
        }

		/// <summary>
		/// Initiates an asynchronous action to upload files from a local directory to a remote directory. This method only uploads files at the top level, not any
		/// sub directories of the local directory.
		/// </summary>
		/// <param name="localDirectoryPath">The local directory path of the file.</param>
		/// <param name="localFiles">The local files.</param>
		/// <param name="remoteDirectoryPath">The remote directory path.</param>
		/// <param name="transferOptions">The TransferOptions instance.</param>
		/// <returns></returns>
        public IAsyncResult BeginUploadFiles(string localDirectoryPath, IFileInfo[] localFiles, string remoteDirectoryPath, TransferOptions transferOptions)
        {
            return BeginUploadFiles(localDirectoryPath, localFiles, remoteDirectoryPath, transferOptions, OnUploadFilesCompleted, null);
        }

		/// <summary>
		/// Initiates an asynchronous action to upload files from a local directory to a remote directory.
		/// </summary>
		/// <param name="localDirectoryPath">The local directory path of the file.</param>
		/// <param name="remoteDirectoryPath">The remote directory path.</param>
		/// <param name="searchPattern">The search pattern.</param>
		/// <param name="callback">The AsyncCallback delegate.</param>
		/// <param name="state">The state of the async process.</param>
		/// <returns></returns>
		public IAsyncResult BeginUploadFiles(string localDirectoryPath, string remoteDirectoryPath, string searchPattern, AsyncCallback callback, object state)
		{
			// This overload takes no TransferOptions, so only three values are packed, and the
			// worker reads them by the UploadFilesByPattern tag.
			return BeginInvokeMethod(callback, state, FtpMethodInfoStore.UploadFilesByPattern, new object[] {localDirectoryPath, remoteDirectoryPath, searchPattern});
		}

		/// <summary>
		/// Initiates an asynchronous action to upload files from a local directory to a remote directory.
		/// </summary>
		/// <param name="localDirectoryPath">The local directory path of the file.</param>
		/// <param name="remoteDirectoryPath">The remote directory path.</param>
		/// <param name="searchPattern">The search pattern.</param>
		/// <param name="state">The state of the async process.</param>
		/// <returns></returns>
        public IAsyncResult BeginUploadFiles(string localDirectoryPath, string remoteDirectoryPath, string searchPattern, object state)
        {
            return BeginUploadFiles(localDirectoryPath, remoteDirectoryPath, searchPattern, OnUploadFilesCompleted, state);
        }

		/// <summary>
		/// Initiates an asynchronous action to upload files from a local directory to a remote directory.
		/// </summary>
		/// <param name="localDirectoryPath">The local directory path of the file.</param>
		/// <param name="remoteDirectoryPath">The remote directory path.</param>
		/// <param name="searchPattern">The search pattern.</param>
		/// <returns></returns>
        public IAsyncResult BeginUploadFiles(string localDirectoryPath, string remoteDirectoryPath, string searchPattern)
        {
            return BeginUploadFiles(localDirectoryPath, remoteDirectoryPath, searchPattern, OnUploadFilesCompleted, null);
        }

		/// <summary>
		/// Ends an asychronous upload operation.
		/// </summary>
		/// <param name="asyncResult">The async result.</param>
		public void EndUploadFiles(IAsyncResult asyncResult)
		{
			// Every upload overload ends through this one method, which always passes
			// UploadFilesFromPath as the key, whatever tag the matching Begin call used.
			EndInvokeMethod(asyncResult, FtpMethodInfoStore.UploadFilesFromPath);
		}

		#endregion

		#region DownloadFiles

		/// <summary>
		/// Initiates an asynchronous action to download files from a remote path to a local directory.
		/// </summary>
		/// <param name="remotePath">The remote path of the files.</param>
		/// <param name="localDirectoryPath">The local directory path.</param>
		/// <param name="transferOptions">The TransferOptions instance.</param>
		/// <param name="callback">The AsyncCallback delegate.</param>
		/// <param name="state">The state of the async process.</param>
		/// <returns></returns>
		public IAsyncResult BeginDownloadFiles(string remotePath, string localDirectoryPath, TransferOptions transferOptions, AsyncCallback callback, object state)
		{
			// The packed order is remote path, local directory, then options, matched by the
			// DownloadFilesFromPath tag.
			return BeginInvokeMethod(callback, state, FtpMethodInfoStore.DownloadFilesFromPath, new object[] {remotePath, localDirectoryPath, transferOptions});
		}

		/// <summary>
		/// Initiates an asynchronous action to download files from a remote path to a local directory.
		/// </summary>
		/// <param name="remotePath">The remote path of the files.</param>
		/// <param name="localDirectoryPath">The local directory path.</param>
		/// <param name="transferOptions">The TransferOptions instance.</param>
		/// <param name="state">The state of the async process.</param>
		/// <returns></returns>
        public IAsyncResult BeginDownloadFiles(string remotePath, string localDirectoryPath, TransferOptions transferOptions, object state)
        {
            // Wiring OnDownloadFilesCompleted as the callback is what raises
            // DownloadFilesCompleted. Explicit-callback overloads do not.
            return BeginDownloadFiles(remotePath, localDirectoryPath, transferOptions, OnDownloadFilesCompleted, state);
        }

		/// <summary>
		/// Initiates an asynchronous action to download files from a remote path to a local directory.
		/// </summary>
		/// <param name="remotePath">The remote path of the files.</param>
		/// <param name="localDirectoryPath">The local directory path.</param>
		/// <param name="transferOptions">The TransferOptions instance.</param>
		/// <returns></returns>
        public IAsyncResult BeginDownloadFiles(string remotePath, string localDirectoryPath, TransferOptions transferOptions)
        {
            return BeginDownloadFiles(remotePath, localDirectoryPath, transferOptions, OnDownloadFilesCompleted, null);
        }

		/// <summary>
		/// Initiates an asynchronous action to download files from a remote directory to a local directory.
		/// </summary>
		/// <param name="remoteDirectoryPath">The remote directory path of the files.</param>
		/// <param name="remoteFiles">The remote files.</param>
		/// <param name="localDirectoryPath">The local directory path.</param>
		/// <param name="transferOptions">The TransferOptions instance.</param>
		/// <param name="callback">The AsyncCallback delegate.</param>
		/// <param name="state">The state of the async process.</param>
		/// <returns></returns>
        public IAsyncResult BeginDownloadFiles(string remoteDirectoryPath, string[] remoteFiles, string localDirectoryPath, TransferOptions transferOptions, AsyncCallback callback, object state)
		{
			// The tag DownloadFilesFromNames marks the second slot as a string array.
			return BeginInvokeMethod(callback, state, FtpMethodInfoStore.DownloadFilesFromNames, new object[] {remoteDirectoryPath, remoteFiles, localDirectoryPath, transferOptions});
		}

		/// <summary>
		/// Initiates an asynchronous action to download files from a remote directory to a local directory.
		/// </summary>
		/// <param name="remoteDirectoryPath">The remote directory path of the files.</param>
		/// <param name="remoteFiles">The remote files.</param>
		/// <param name="localDirectoryPath">The local directory path.</param>
		/// <param name="transferOptions">The TransferOptions instance.</param>
		/// <param name="state">The state of the async process.</param>
		/// <returns></returns>
        public IAsyncResult BeginDownloadFiles(string remoteDirectoryPath, string[] remoteFiles, string localDirectoryPath, TransferOptions transferOptions, object state)
        {
            return BeginDownloadFiles(remoteDirectoryPath, remoteFiles, localDirectoryPath, transferOptions, OnDownloadFilesCompleted, state);
        }

		/// <summary>
		/// Initiates an asynchronous action to download files from a remote directory to a local directory.
		/// </summary>
		/// <param name="remoteDirectoryPath">The remote directory path of the files.</param>
		/// <param name="remoteFiles">The remote files.</param>
		/// <param name="localDirectoryPath">The local directory path.</param>
		/// <param name="transferOptions">The TransferOptions instance.</param>
		/// <returns></returns>
        public IAsyncResult BeginDownloadFiles(string remoteDirectoryPath, string[] remoteFiles, string localDirectoryPath, TransferOptions transferOptions)
        {
            return BeginDownloadFiles(remoteDirectoryPath, remoteFiles, localDirectoryPath, transferOptions, OnDownloadFilesCompleted, null);
        }

		/// <summary>
		/// Initiates an asynchronous action to download files from a remote directory to a local directory.
		/// </summary>
		/// <param name="remoteDirectoryPath">The remote directory path of the files.</param>
		/// <param name="remoteFiles">The remote files.</param>
		/// <param name="localDirectoryPath">The local directory path.</param>
		/// <param name="transferOptions">The TransferOptions instance.</param>
		/// <param name="callback">The AsyncCallback delegate.</param>
		/// <param name="state">The state of the async process.</param>
		/// <returns></returns>
		public IAsyncResult BeginDownloadFiles(string remoteDirectoryPath, IFileInfo[] remoteFiles, string localDirectoryPath, TransferOptions transferOptions, AsyncCallback callback, object state)
		{
			// The tag DownloadFilesFromInfos marks the second slot as IFileInfo objects.
			return BeginInvokeMethod(callback, state, FtpMethodInfoStore.DownloadFilesFromInfos, new object[] {remoteDirectoryPath, remoteFiles, localDirectoryPath, transferOptions});
		}

		/// <summary>
		/// Initiates an asynchronous action to download files from a remote directory to a local directory.
		/// </summary>
		/// <param name="remoteDirectoryPath">The remote directory path of the files.</param>
		/// <param name="remoteFiles">The remote files.</param>
		/// <param name="localDirectoryPath">The local directory path.</param>
		/// <param name="transferOptions">The TransferOptions instance.</param>
		/// <param name="state">The state of the async process.</param>
		/// <returns></returns>
        public IAsyncResult BeginDownloadFiles(string remoteDirectoryPath, IFileInfo[] remoteFiles, string localDirectoryPath, TransferOptions transferOptions, object state)
        {
            return BeginDownloadFiles(remoteDirectoryPath, remoteFiles, localDirectoryPath, transferOptions, OnDownloadFilesCompleted, state);
        }

		/// <summary>
		/// Initiates an asynchronous action to download files from a remote directory to a local directory.
		/// </summary>
		/// <param name="remoteDirectoryPath">The remote directory path of the files.</param>
		/// <param name="remoteFiles">The remote files.</param>
		/// <param name="localDirectoryPath">The local directory path.</param>
		/// <param name="transferOptions">The TransferOptions instance.</param>
		/// <returns></returns>
        public IAsyncResult BeginDownloadFiles(string remoteDirectoryPath, IFileInfo[] remoteFiles, string localDirectoryPath, TransferOptions transferOptions)
        {
            return BeginDownloadFiles(remoteDirectoryPath, remoteFiles, localDirectoryPath, transferOptions, OnDownloadFilesCompleted, null);
        }

		/// <summary>
		/// Initiates an asynchronous action to download files from a remote directory to a local directory.
		/// </summary>
		/// <param name="remoteDirectoryPath">The remote directory path.</param>
		/// <param name="localDirectoryPath">The local directory path.</param>
		/// <param name="searchPattern">The search pattern.</param>
		/// <param name="callback">The AsyncCallback delegate.</param>
		/// <param name="state">The state of the async process.</param>
		/// <returns></returns>
		public IAsyncResult BeginDownloadFiles(string remoteDirectoryPath, string localDirectoryPath, string searchPattern, AsyncCallback callback, object state)
		{
			// No options are packed for the pattern form, so the worker reads three values by the
			// DownloadFilesByPattern tag.
			return BeginInvokeMethod(callback, state, FtpMethodInfoStore.DownloadFilesByPattern, new object[] {remoteDirectoryPath, localDirectoryPath, searchPattern});
		}

		/// <summary>
		/// Initiates an asynchronous action to download files from a remote directory to a local directory.
		/// </summary>
		/// <param name="remoteDirectoryPath">The remote directory path.</param>
		/// <param name="localDirectoryPath">The local directory path.</param>
		/// <param name="searchPattern">The search pattern.</param>
		/// <param name="state">The state of the async process.</param>
		/// <returns></returns>
        public IAsyncResult BeginDownloadFiles(string remoteDirectoryPath, string localDirectoryPath, string searchPattern, object state)
        {
            return BeginDownloadFiles(remoteDirectoryPath, localDirectoryPath, searchPattern, OnDownloadFilesCompleted, state);
        }

		/// <summary>
		/// Initiates an asynchronous action to download files from a remote directory to a local directory.
		/// </summary>
		/// <param name="remoteDirectoryPath">The remote directory path.</param>
		/// <param name="localDirectoryPath">The local directory path.</param>
		/// <param name="searchPattern">The search pattern.</param>
		/// <returns></returns>
        public IAsyncResult BeginDownloadFiles(string remoteDirectoryPath, string localDirectoryPath, string searchPattern)
        {
            return BeginDownloadFiles(remoteDirectoryPath, localDirectoryPath, searchPattern, OnDownloadFilesCompleted, null);
        }

		/// <summary>
		/// Ends an asychronous download operation.
		/// </summary>
		/// <param name="asyncResult">The async result.</param>
		public void EndDownloadFiles(IAsyncResult asyncResult)
		{
			// Every download overload ends here with DownloadFilesFromPath as the key.
			EndInvokeMethod(asyncResult, FtpMethodInfoStore.DownloadFilesFromPath);
		}

		#endregion


		#region MoveFiles

		public IAsyncResult BeginMoveFiles(string remoteDirectoryPath, string destinationRemoteDirectoryPath, TransferOptions options, AsyncCallback callback, object state)
		{
			// The options object is handed to the worker as is. Whether it gets the move flag
			// depends on the worker, not this method.
			return BeginInvokeMethod(callback, state, FtpMethodInfoStore.MoveFilesWithOptions, new object[] {remoteDirectoryPath, destinationRemoteDirectoryPath, options});
		}

		public IAsyncResult BeginMoveFiles(string remoteDirectoryPath, string destinationRemoteDirectoryPath, TransferOptions options, object state)
		{
			// This calls BeginInvokeMethod directly with OnMoveFilesCompleted rather than chaining
			// through the callback overload, and the effect is the same: MoveFilesCompleted fires
			// on completion.
			return BeginInvokeMethod(OnMoveFilesCompleted, state, FtpMethodInfoStore.MoveFilesWithOptions, new object[] {remoteDirectoryPath, destinationRemoteDirectoryPath, options});
		}

		public IAsyncResult BeginMoveFiles(string remoteDirectoryPath, string destinationRemoteDirectoryPath, TransferOptions options)
		{
			return BeginInvokeMethod(OnMoveFilesCompleted, null, FtpMethodInfoStore.MoveFilesWithOptions, new object[] { remoteDirectoryPath, destinationRemoteDirectoryPath, options });
		}

		public IAsyncResult BeginMoveFiles(string remoteDirectoryPath, string destinationRemoteDirectoryPath, string searchPattern, AsyncCallback callback, object state)
		{
			// Pattern moves pack the pattern string in place of options, under the
			// MoveFilesByPattern tag.
			return BeginInvokeMethod(callback, state, FtpMethodInfoStore.MoveFilesByPattern, new object[] {remoteDirectoryPath, destinationRemoteDirectoryPath, searchPattern});
		}

		public IAsyncResult BeginMoveFiles(string remoteDirectoryPath, string destinationRemoteDirectoryPath, string searchPattern, object state)
		{
			return BeginInvokeMethod(OnMoveFilesCompleted, state, FtpMethodInfoStore.MoveFilesByPattern, new object[] {remoteDirectoryPath, destinationRemoteDirectoryPath, searchPattern});
		}

		public IAsyncResult BeginMoveFiles(string remoteDirectoryPath, string destinationRemoteDirectoryPath, string searchPattern)
		{
			return BeginInvokeMethod(OnMoveFilesCompleted, null, FtpMethodInfoStore.MoveFilesByPattern, new object[] { remoteDirectoryPath, destinationRemoteDirectoryPath, searchPattern });
		}


		public IAsyncResult BeginMoveFiles(string remoteDirectoryPath, IFileInfo[] remoteFilesToTransfer, string destinationRemoteDirectoryPath, TransferOptions options, AsyncCallback callback, object state)
		{
			// The tag MoveFilesFromInfos marks the second slot as IFileInfo objects.
			return BeginInvokeMethod(callback, state, FtpMethodInfoStore.MoveFilesFromInfos, new object[] {remoteDirectoryPath, remoteFilesToTransfer, destinationRemoteDirectoryPath, options});
		}

		public IAsyncResult BeginMoveFiles(string remoteDirectoryPath, IFileInfo[] remoteFilesToTransfer, string destinationRemoteDirectoryPath, TransferOptions options, object state)
		{
			return BeginInvokeMethod(OnMoveFilesCompleted, state, FtpMethodInfoStore.MoveFilesFromInfos, new object[] {remoteDirectoryPath, remoteFilesToTransfer, destinationRemoteDirectoryPath, options});
		}

		public IAsyncResult BeginMoveFiles(string remoteDirectoryPath, IFileInfo[] remoteFilesToTransfer, string destinationRemoteDirectoryPath, TransferOptions options)
		{
			return BeginInvokeMethod(OnMoveFilesCompleted, null, FtpMethodInfoStore.MoveFilesFromInfos, new object[] { remoteDirectoryPath, remoteFilesToTransfer, destinationRemoteDirectoryPath, options });
		}


		public IAsyncResult BeginMoveFiles(string remoteDirectoryPath, string[] remoteFilesToTransfer, string destinationRemoteDirectoryPath, TransferOptions options, AsyncCallback callback, object state)
		{
			// The tag MoveFilesFromNames marks the second slot as a string array.
			return BeginInvokeMethod(callback, state, FtpMethodInfoStore.MoveFilesFromNames, new object[] {remoteDirectoryPath, remoteFilesToTransfer, destinationRemoteDirectoryPath, options});
		}

		public IAsyncResult BeginMoveFiles(string remoteDirectoryPath, string[] remoteFilesToTransfer, string destinationRemoteDirectoryPath, TransferOptions options, object state)
		{
			return BeginInvokeMethod(OnMoveFilesCompleted, state, FtpMethodInfoStore.MoveFilesFromNames, new object[] {remoteDirectoryPath, remoteFilesToTransfer, destinationRemoteDirectoryPath, options});
		}

		public IAsyncResult BeginMoveFiles(string remoteDirectoryPath, string[] remoteFilesToTransfer, string destinationRemoteDirectoryPath, TransferOptions options)
		{
			return BeginInvokeMethod(OnMoveFilesCompleted, null, FtpMethodInfoStore.MoveFilesFromNames, new object[] { remoteDirectoryPath, remoteFilesToTransfer, destinationRemoteDirectoryPath, options });
		}

		public IAsyncResult BeginMoveFiles(string remoteDirectoryPath, string destinationRemoteDirectoryPath, AsyncCallback callback, object state)
		{
			// Only two values are packed. MoveAllFiles carries no filter and no options.
			return BeginInvokeMethod(callback, state, FtpMethodInfoStore.MoveAllFiles, new object[] {remoteDirectoryPath, destinationRemoteDirectoryPath});
		}

		public IAsyncResult BeginMoveFiles(string remoteDirectoryPath, string destinationRemoteDirectoryPath, object state)
		{
			return BeginInvokeMethod(OnMoveFilesCompleted, state, FtpMethodInfoStore.MoveAllFiles, new object[] {remoteDirectoryPath, destinationRemoteDirectoryPath});
		}

		public IAsyncResult BeginMoveFiles(string remoteDirectoryPath, string destinationRemoteDirectoryPath)
		{
			return BeginInvokeMethod(OnMoveFilesCompleted, null, FtpMethodInfoStore.MoveAllFiles, new object[] { remoteDirectoryPath, destinationRemoteDirectoryPath });
		}

		public void EndMoveFiles(IAsyncResult asyncResult)
		{
			// Every move overload ends here with MoveFilesWithOptions as the key, whatever tag the
			// Begin call used.
			EndInvokeMethod(asyncResult, FtpMethodInfoStore.MoveFilesWithOptions);
		}

		#endregion

		#endregion

		#endregion

    	#region Non-Public Properties

    	/// <summary>
    	/// An internal switch stored in skipCommandResponses. Reads and writes pass straight through, with
    	/// no locking or checks.
    	/// </summary>
    	internal bool SkipCommandResponses
    	{
    		get { return skipCommandResponses; }
    		set { skipCommandResponses = value; }
    	}

    	#endregion

        #region Non-Public Methods

        private void OnCommandSent(string command)
        {
            // The trace is written before handlers run, so the log keeps the command even if a
            // CommandResponse handler throws.
            Trace(TraceEventType.Information, FtpTraceType.Command, command);
			// Response is null on purpose. Handlers tell a sent command from a received reply by
			// which of the two fields is set.
			OnCommandResponse(new CommandResponseEventArgs(command, null));
        }

        internal void OnResponseReceived(string response)
        {
            Trace(TraceEventType.Information, FtpTraceType.Response, response);
			// Command is null here, the mirror of OnCommandSent, so exactly one of the two fields
			// is set in each event.
			OnCommandResponse(new CommandResponseEventArgs(null, response));
        }

        internal void Trace(TraceEventType type, FtpTraceType traceType, string message)
        {
            // The enum name from ToString, such as Command or Response, is the category string, so
            // renaming an enum member changes what appears in the trace. UniqueId ties each line
            // to this client instance when several are active.
            XTrace.WriteLine(null, this, type, UniqueId, message, traceType.ToString());
        }

        #endregion
    }
}

using System;
using System.ComponentModel;
using Quatezo.IO;

namespace Quatezo.Net
{
	public partial class Ftp : FileSystem
	{
		/// <overloads>
		///   <summary>
		///     Sets the permissions on the specified remote file, asynchronously.
		///   </summary>
		/// </overloads>
		/// <summary>
		///   Sets the permissions on the specified remote file, asynchronously.
		/// </summary>
		/// <param name="remotePath">
		///   The path to the file on the remote system that will have its permissions changed.
		/// </param>
		/// <param name="permissions">
		///   The new permissions.
		/// </param>
		/// <returns>
		///   An <see cref="IAsyncResult"/> that represents the asynchronous operation.
		/// </returns>
		/// <exception cref="InvalidPathException">
		///   <paramref name="remotePath"/> is invalid.
		/// </exception>
		/// <seealso cref="BeginSetFilePermissions(string,int,AsyncCallback,object)"/>
		/// <seealso cref="EndSetFilePermissions"/>
		/// <seealso cref="SetFilePermissions(string,string)"/>
		/// <seealso cref="SetFilePermissionsCompleted"/>
		public IAsyncResult BeginSetFilePermissions(string remotePath, int permissions)
		{
			// Passes the class's own completion handler so that finishing the operation raises
			// SetFilePermissionsCompleted. No state object is attached.
			return BeginSetFilePermissions(remotePath, permissions, OnSetFilePermissionsCompleted, null);
		}

		/// <summary>
		///   Sets the specified remote file's permissions, asynchronously.
		/// </summary>
		/// <param name="remotePath">
		///   The path to the file on the remote system that will have its permissions changed.
		/// </param>
		/// <param name="permissions">
		///   The new permissions.
		/// </param>
		/// <param name="callback">
		///   The optional <see cref="AsyncCallback"/> to invoke when the operation is completes.
		/// </param>
		/// <param name="state">
		///   A user-created object containing information about the asynchronous operation.
		/// </param>
		/// <returns>
		///   An asynchronous operation object.
		/// </returns>
		/// <exception cref="InvalidPathException">
		///   <paramref name="remotePath"/> is invalid.
		/// </exception>
		/// <seealso cref="EndSetFilePermissions"/>
		/// <seealso cref="SetFilePermissions(string,string)"/>
		/// <seealso cref="SetFilePermissionsCompleted"/>
		public IAsyncResult BeginSetFilePermissions(string remotePath, string permissions, AsyncCallback callback, object state)
		{
			// The path is checked before anything is queued, so an invalid path throws on the
			// calling thread and no background job starts.
			FileSystemPath.ValidateRemotePath(remotePath, "remotePath");

			// The argument array must match the order that the SetFilePermissionsString job reads:
			// path first, then the permission string.
			return BeginAsyncMethodCore(callback, state, FtpMethodInfoStore.SetFilePermissionsString, new object[] { remotePath, permissions });
		}

		/// <summary>
		///   Sets the permissions on the specified remote file, asynchronously.
		/// </summary>
		/// <param name="remotePath">
		///   The path to the file on the remote system that will have its permissions changed.
		/// </param>
		/// <param name="permissions">
		///   The new permissions.
		/// </param>
		/// <param name="state">
		///   A user-created object containing information about the asynchronous operation.
		/// </param>
		/// <returns>
		///   An <see cref="IAsyncResult"/> that represents the asynchronous operation.
		/// </returns>
		/// <exception cref="InvalidPathException">
		///   <paramref name="remotePath"/> is invalid.
		/// </exception>
		/// <seealso cref="BeginSetFilePermissions(string,int,AsyncCallback,object)"/>
		/// <seealso cref="EndSetFilePermissions"/>
		/// <seealso cref="SetFilePermissions(string,string)"/>
		/// <seealso cref="SetFilePermissionsCompleted"/>
		public IAsyncResult BeginSetFilePermissions(string remotePath, string permissions, object state)
		{
			// Routes completion through OnSetFilePermissionsCompleted and forwards the caller's
			// state unchanged.
			return BeginSetFilePermissions(remotePath, permissions, OnSetFilePermissionsCompleted, state);
		}

		/// <summary>
		///   Sets the permissions on the specified remote file, asynchronously.
		/// </summary>
		/// <param name="remotePath">
		///   The path to the file on the remote system that will have its permissions changed.
		/// </param>
		/// <param name="permissions">
		///   The new permissions.
		/// </param>
		/// <returns>
		///   An <see cref="IAsyncResult"/> that represents the asynchronous operation.
		/// </returns>
		/// <exception cref="InvalidPathException">
		///   <paramref name="remotePath"/> is invalid.
		/// </exception>
		/// <seealso cref="BeginSetFilePermissions(string,int,AsyncCallback,object)"/>
		/// <seealso cref="EndSetFilePermissions"/>
		/// <seealso cref="SetFilePermissions(string,string)"/>
		/// <seealso cref="SetFilePermissionsCompleted"/>
		public IAsyncResult BeginSetFilePermissions(string remotePath, string permissions)
		{
			// Same as the state overload but with a null state object.
			return BeginSetFilePermissions(remotePath, permissions, OnSetFilePermissionsCompleted, null);
		}

		/// <summary>
		///   Ends an asynchronous <see cref="SetFilePermissions(string,string)"/> operation.
		/// </summary>
		/// <param name="asyncResult">
		///   An <see cref="IAsyncResult"/> object that represents an asynchronous method call.
		/// </param>
		/// <exception cref="ArgumentException">
		///   <paramref name="asyncResult"/> is <see langword="null"/>.
		/// </exception>
		/// <exception cref="InvalidOperationException">
		///   <paramref name="asyncResult"/> did not originate from <see cref="BeginSetFilePermissions(string,string)"/>.
		/// </exception>
		/// <seealso cref="BeginSetFilePermissions(string,string)"/>
		/// <seealso cref="EndSetFilePermissions"/>
		/// <seealso cref="SetFilePermissions(string,string)"/>
		/// <seealso cref="SetFilePermissionsCompleted"/>
		public void EndSetFilePermissions(IAsyncResult asyncResult)
		{
			// The method tag passed here must match the one the job was started with, or the end
			// call is rejected.
			EndAsyncMethodCore(asyncResult, FtpMethodInfoStore.SetFilePermissions);
		}

		/// <summary>
		///   Occurs after a <see cref="BeginGetServerTimeDifference"/> call has been completed.
		/// </summary>
		/// <seealso cref="BeginGetServerTimeDifference"/>
		/// <seealso cref="GetServerTimeDifference"/>
		/// <seealso cref="GetServerTimeDifferenceCompleted"/>
		/// <seealso cref="EndGetServerTimeDifference"/>
		[Description("Occurs after a BeginGetServerTimeDifference call has been completed.")]
		public event EventHandler<AsyncMethodCompletedEventArgs> GetServerTimeDifferenceCompleted;

		/// <summary>
		///   Called when the <see cref="BeginGetServerTimeDifference()"/> operation completes.
		/// </summary>
		/// <param name="asyncResult">
		///   The <see cref="IAsyncResult"/> object that represents the asynchronous method call.
		/// </param>
		/// <seealso cref="BeginGetServerTimeDifference"/>
		/// <seealso cref="GetServerTimeDifference"/>
		/// <seealso cref="GetServerTimeDifferenceCompleted"/>
		/// <seealso cref="EndGetServerTimeDifference"/>
		protected virtual void OnGetServerTimeDifferenceCompleted(IAsyncResult asyncResult)
		{
			// With no subscribers, nothing is raised and no event arguments are allocated.
			if (GetServerTimeDifferenceCompleted == null)
			{
				return;
			}

			// When a synchronizing object is set, the event is marshalled to its thread with
			// BeginInvoke, so handlers run later and never on the worker thread.
			if (SynchronizingObject != null)
			{
				SynchronizingObject.BeginInvoke(GetServerTimeDifferenceCompleted, new object[] { this, new AsyncMethodCompletedEventArgs(asyncResult) });
			}
			else
			{
				// Without a synchronizing object, handlers run synchronously on the thread that
				// completed the job.
				GetServerTimeDifferenceCompleted(this, new AsyncMethodCompletedEventArgs(asyncResult));
			}
		}

		/// <summary>
		///   Gets the time difference between the client and the FTP server, asynchronously.
		/// </summary>
		/// <param name="callback">
		///   The optional <see cref="AsyncCallback"/> to invoke when the operation is completes.
		/// </param>
		/// <param name="state">
		///   A user-created object containing information about the asynchronous operation.
		/// </param>
		/// <returns>
		///   An asynchronous operation object.
		/// </returns>
		/// <seealso cref="BeginGetServerTimeDifference"/>
		/// <seealso cref="GetServerTimeDifference"/>
		/// <seealso cref="GetServerTimeDifferenceCompleted"/>
		/// <seealso cref="EndGetServerTimeDifference"/>
		public IAsyncResult BeginGetServerTimeDifference(AsyncCallback callback, object state)
		{
			// This job takes no arguments, but an empty array is still passed rather than null.
			return BeginAsyncMethodCore(callback, state, FtpMethodInfoStore.GetServerTimeDifference, new object[0]);
		}

		/// <summary>
		///   Gets the time difference between the client and the FTP server, asynchronously.
		/// </summary>
		/// <param name="state">
		///   A user-created object containing information about the asynchronous operation.
		/// </param>
		/// <returns>
		///   An <see cref="IAsyncResult"/> that represents the asynchronous operation.
		/// </returns>
		/// <seealso cref="BeginGetServerTimeDifference"/>
		/// <seealso cref="GetServerTimeDifference"/>
		/// <seealso cref="GetServerTimeDifferenceCompleted"/>
		/// <seealso cref="EndGetServerTimeDifference"/>
		public IAsyncResult BeginGetServerTimeDifference(object state)
		{
			// Completion goes through OnGetServerTimeDifferenceCompleted, so subscribers to
			// GetServerTimeDifferenceCompleted are notified.
			return BeginGetServerTimeDifference(OnGetServerTimeDifferenceCompleted, state);
		}

		/// <summary>
		///   Gets the time difference between the client and the FTP server, asynchronously.
		/// </summary>
		/// <returns>
		///   An <see cref="IAsyncResult"/> that represents the asynchronous operation.
		/// </returns>
		/// <seealso cref="BeginGetServerTimeDifference"/>
		/// <seealso cref="GetServerTimeDifference"/>
		/// <seealso cref="GetServerTimeDifferenceCompleted"/>
		/// <seealso cref="EndGetServerTimeDifference"/>
		public IAsyncResult BeginGetServerTimeDifference()
		{
			// Same as the state overload with a null state object.
			return BeginGetServerTimeDifference(OnGetServerTimeDifferenceCompleted, null);
		}

		/// <summary>
		///   Ends an asynchronous <see cref="GetServerTimeDifference"/> operation.
		/// </summary>
		/// <param name="asyncResult">
		///   An <see cref="IAsyncResult"/> object that represents an asynchronous method call.
		/// </param>
		/// <returns>
		///   A <see cref="TimeSpan">TimeSpan</see>.
		/// </returns>
		/// <exception cref="ArgumentException">
		///   <paramref name="asyncResult"/> is <see langword="null"/>.
		/// </exception>
		/// <exception cref="InvalidOperationException">
		///   <paramref name="asyncResult"/> did not originate from <see cref="BeginGetServerTimeDifference"/>.
		/// </exception>
		/// <seealso cref="BeginGetServerTimeDifference"/>
		/// <seealso cref="GetServerTimeDifference"/>
		/// <seealso cref="GetServerTimeDifferenceCompleted"/>
		/// <seealso cref="EndGetServerTimeDifference"/>
		public TimeSpan EndGetServerTimeDifference(IAsyncResult asyncResult)
		{
			// The job's result is boxed, so the cast fails if the job under this tag ever returns
			// anything other than a TimeSpan.
			return (TimeSpan) EndAsyncMethodCore(asyncResult, FtpMethodInfoStore.GetServerTimeDifference);
		}

		/// <summary>
		///   Occurs after a <see cref="BeginSetMultipleFilesPermissions"/> call has been completed.
		/// </summary>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,FtpFilePermissions,RecursionMode,SearchCondition)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,FtpFilePermissions,RecursionMode,SearchCondition,AsyncCallback,Object)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,FtpFilePermissions,RecursionMode,SearchCondition,Object)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,int,RecursionMode,SearchCondition)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,int,RecursionMode,SearchCondition,AsyncCallback,Object)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,int,RecursionMode,SearchCondition,Object)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,string,RecursionMode,SearchCondition)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,string,RecursionMode,SearchCondition,AsyncCallback,Object)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,string,RecursionMode,SearchCondition,Object)"/>
		/// <seealso cref="EndSetMultipleFilesPermissions"/>
		/// <seealso cref="SetMultipleFilesPermissions(string,FtpFilePermissions,RecursionMode,SearchCondition)"/>
		/// <seealso cref="SetMultipleFilesPermissions(string,int,RecursionMode,SearchCondition)"/>
		/// <seealso cref="SetMultipleFilesPermissions(string,string,RecursionMode,SearchCondition)"/>
		[Description("Occurs after a BeginSetMultipleFilesPermissions call has been completed.")]
		public event EventHandler<AsyncMethodCompletedEventArgs> SetMultipleFilesPermissionsCompleted;

		/// <summary>
		///   Called when the <see cref="BeginSetMultipleFilesPermissions(string,FtpFilePermissions,RecursionMode,SearchCondition,AsyncCallback,Object)"/>,
		///     <see cref="BeginSetMultipleFilesPermissions(string,FtpFilePermissions,RecursionMode,SearchCondition,Object)"/>,
		///     <see cref="BeginSetMultipleFilesPermissions(string,FtpFilePermissions,RecursionMode,SearchCondition)"/>,
		///     <see cref="BeginSetMultipleFilesPermissions(string,int,RecursionMode,SearchCondition,AsyncCallback,Object)"/>,
		///     <see cref="BeginSetMultipleFilesPermissions(string,int,RecursionMode,SearchCondition,Object)"/>,
		///     <see cref="BeginSetMultipleFilesPermissions(string,int,RecursionMode,SearchCondition)"/>,
		///     <see cref="BeginSetMultipleFilesPermissions(string,string,RecursionMode,SearchCondition,AsyncCallback,Object)"/>,
		///     <see cref="BeginSetMultipleFilesPermissions(string,string,RecursionMode,SearchCondition,Object)"/> and
		///     <see cref="BeginSetMultipleFilesPermissions(string,string,RecursionMode,SearchCondition)"/> operations complete.
		/// </summary>
		/// <param name="asyncResult">
		///   The <see cref="IAsyncResult"/> object that represents the asynchronous method call.
		/// </param>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,FtpFilePermissions,RecursionMode,SearchCondition)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,FtpFilePermissions,RecursionMode,SearchCondition,AsyncCallback,Object)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,FtpFilePermissions,RecursionMode,SearchCondition,Object)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,int,RecursionMode,SearchCondition)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,int,RecursionMode,SearchCondition,AsyncCallback,Object)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,int,RecursionMode,SearchCondition,Object)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,string,RecursionMode,SearchCondition)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,string,RecursionMode,SearchCondition,AsyncCallback,Object)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,string,RecursionMode,SearchCondition,Object)"/>
		/// <seealso cref="EndSetMultipleFilesPermissions"/>
		/// <seealso cref="SetMultipleFilesPermissions(string,FtpFilePermissions,RecursionMode,SearchCondition)"/>
		/// <seealso cref="SetMultipleFilesPermissions(string,int,RecursionMode,SearchCondition)"/>
		/// <seealso cref="SetMultipleFilesPermissions(string,string,RecursionMode,SearchCondition)"/>
		protected virtual void OnSetMultipleFilesPermissionsCompleted(IAsyncResult asyncResult)
		{
			// With no subscribers, the event is not raised.
			if (SetMultipleFilesPermissionsCompleted == null)
			{
				return;
			}

			// Handlers are marshalled to the synchronizing object's thread when one is set,
			// otherwise they are invoked directly on the completing thread.
			if (SynchronizingObject != null)
			{
				SynchronizingObject.BeginInvoke(SetMultipleFilesPermissionsCompleted, new object[] { this, new AsyncMethodCompletedEventArgs(asyncResult) });
			}
			else
			{
				SetMultipleFilesPermissionsCompleted(this, new AsyncMethodCompletedEventArgs(asyncResult));
			}
		}

		/// <overloads>
		///   <summary>
		///     Sets the permissions on all the files of the remote directory that match the specified search condition, asynchronously.
		///   </summary>
		///   <para>
		///     The <paramref name="searchCondition"/> parameter allows or prevents specific file system items from being evaluated.
		///       If you exclude directories from the search, but request that the search should be recursive, the attributes are
		///       not applied to sub-directories that match the criteria.
		///   </para>
		///   <note type="note">
		///     This method is a higher level alternative to calling <see cref="SetFilePermissions(string,string)"/> for each individual
		///       file of the target directory.
		///   </note>
		/// </overloads>
		/// <summary>
		///   Sets the permissions on all the files of the remote directory that match the specified search condition, asynchronously.
		/// </summary>
		/// <param name="remotePath">
		///   The path to the remote directory whose files will have the permissions applied.
		/// </param>
		/// <param name="permissions">
		///   A <see cref="FtpFilePermissions"/> value indicating the permissions to set on the remote files.
		/// </param>
		/// <param name="recursive">
		///   A <see cref="RecursionMode"/> value indicating whether the method should be executed recursively or not.
		/// </param>
		/// <param name="searchCondition">
		///   A <see cref="SearchCondition"/> value indicating which items will be included in the search.
		/// </param>
		/// <returns>
		///   An <see cref="IAsyncResult"/> that represents the asynchronous operation.
		/// </returns>
		/// <exception cref="InvalidPathException">
		///   <paramref name="remotePath"/> is invalid and not <see cref="String.Empty"/>.
		/// </exception>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,FtpFilePermissions,RecursionMode,SearchCondition,AsyncCallback,Object)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,FtpFilePermissions,RecursionMode,SearchCondition,Object)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,int,RecursionMode,SearchCondition,AsyncCallback,Object)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,int,RecursionMode,SearchCondition)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,int,RecursionMode,SearchCondition,Object)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,string,RecursionMode,SearchCondition,AsyncCallback,Object)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,string,RecursionMode,SearchCondition)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,string,RecursionMode,SearchCondition,Object)"/>
		/// <seealso cref="EndSetMultipleFilesPermissions"/>
		/// <seealso cref="SetMultipleFilesPermissions(string,FtpFilePermissions,RecursionMode,SearchCondition)"/>
		/// <seealso cref="SetMultipleFilesPermissions(string,int,RecursionMode,SearchCondition)"/>
		/// <seealso cref="SetMultipleFilesPermissions(string,string,RecursionMode,SearchCondition)"/>
		/// <seealso cref="SetMultipleFilesPermissionsCompleted"/>
		public IAsyncResult BeginSetMultipleFilesPermissions(string remotePath, FtpFilePermissions permissions, RecursionMode recursive, SearchCondition searchCondition, AsyncCallback callback, object state)
		{
			// Unlike the single-file overloads, an empty path is accepted here. Any other invalid
			// path throws before the job is queued.
			FileSystemPath.ValidateRemotePathCanBeEmpty(remotePath, "remotePath");

			// The arguments must stay in this order: path, permissions, recursion mode, search
			// condition. The worker for SetMultipleFilesPermissions reads them by position.
			return BeginAsyncMethodCore(callback, state, FtpMethodInfoStore.SetMultipleFilesPermissions, new object[] { remotePath, permissions, recursive, searchCondition });
		}

		/// <summary>
		///   Sets the permissions on all the files of the remote directory that match the specified search condition, asynchronously.
		/// </summary>
		/// <param name="remotePath">
		///   The path to the remote directory whose files will have the permissions applied.
		/// </param>
		/// <param name="permissions">
		///   A <see cref="FtpFilePermissions"/> value indicating the permissions to set on the remote files.
		/// </param>
		/// <param name="recursive">
		///   A <see cref="RecursionMode"/> value indicating whether the method should be executed recursively or not.
		/// </param>
		/// <param name="searchCondition">
		///   A <see cref="SearchCondition"/> value indicating which items will be included in the search.
		/// </param>
		/// <param name="state">
		///   A user-created object containing information about the asynchronous operation.
		/// </param>
		/// <returns>
		///   An <see cref="IAsyncResult"/> that represents the asynchronous operation.
		/// </returns>
		/// <exception cref="InvalidPathException">
		///   <paramref name="remotePath"/> is invalid and not <see cref="String.Empty"/>.
		/// </exception>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,FtpFilePermissions,RecursionMode,SearchCondition)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,FtpFilePermissions,RecursionMode,SearchCondition,AsyncCallback,Object)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,int,RecursionMode,SearchCondition,AsyncCallback,Object)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,int,RecursionMode,SearchCondition)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,int,RecursionMode,SearchCondition,Object)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,string,RecursionMode,SearchCondition,AsyncCallback,Object)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,string,RecursionMode,SearchCondition)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,string,RecursionMode,SearchCondition,Object)"/>
		/// <seealso cref="EndSetMultipleFilesPermissions"/>
		/// <seealso cref="SetMultipleFilesPermissions(string,FtpFilePermissions,RecursionMode,SearchCondition)"/>
		/// <seealso cref="SetMultipleFilesPermissions(string,int,RecursionMode,SearchCondition)"/>
		/// <seealso cref="SetMultipleFilesPermissions(string,string,RecursionMode,SearchCondition)"/>
		/// <seealso cref="SetMultipleFilesPermissionsCompleted"/>
		public IAsyncResult BeginSetMultipleFilesPermissions(string remotePath, FtpFilePermissions permissions, RecursionMode recursive, SearchCondition searchCondition, object state)
		{
			// Uses the built-in completion handler so the SetMultipleFilesPermissionsCompleted
			// event fires. The caller's state is carried through.
			return BeginSetMultipleFilesPermissions(remotePath, permissions, recursive, searchCondition, OnSetMultipleFilesPermissionsCompleted, state);
		}

		/// <summary>
		///   Sets the permissions on all the files of the remote directory that match the specified search condition, asynchronously.
		/// </summary>
		/// <param name="remotePath">
		///   The path to the remote directory whose files will have the permissions applied.
		/// </param>
		/// <param name="permissions">
		///   A <see cref="FtpFilePermissions"/> value indicating the permissions to set on the remote files.
		/// </param>
		/// <param name="recursive">
		///   A <see cref="RecursionMode"/> value indicating whether the method should be executed recursively or not.
		/// </param>
		/// <param name="searchCondition">
		///   A <see cref="SearchCondition"/> value indicating which items will be included in the search.
		/// </param>
		/// <returns>
		///   An <see cref="IAsyncResult"/> that represents the asynchronous operation.
		/// </returns>
		/// <exception cref="InvalidPathException">
		///   <paramref name="remotePath"/> is invalid and not <see cref="String.Empty"/>.
		/// </exception>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,FtpFilePermissions,RecursionMode,SearchCondition,AsyncCallback,Object)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,FtpFilePermissions,RecursionMode,SearchCondition,Object)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,int,RecursionMode,SearchCondition,AsyncCallback,Object)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,int,RecursionMode,SearchCondition)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,int,RecursionMode,SearchCondition,Object)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,string,RecursionMode,SearchCondition,AsyncCallback,Object)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,string,RecursionMode,SearchCondition)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,string,RecursionMode,SearchCondition,Object)"/>
		/// <seealso cref="EndSetMultipleFilesPermissions"/>
		/// <seealso cref="SetMultipleFilesPermissions(string,FtpFilePermissions,RecursionMode,SearchCondition)"/>
		/// <seealso cref="SetMultipleFilesPermissions(string,int,RecursionMode,SearchCondition)"/>
		/// <seealso cref="SetMultipleFilesPermissions(string,string,RecursionMode,SearchCondition)"/>
		/// <seealso cref="SetMultipleFilesPermissionsCompleted"/>
		public IAsyncResult BeginSetMultipleFilesPermissions(string remotePath, FtpFilePermissions permissions, RecursionMode recursive, SearchCondition searchCondition)
		{
			// Same as the state overload with a null state object.
			return BeginSetMultipleFilesPermissions(remotePath, permissions, recursive, searchCondition, OnSetMultipleFilesPermissionsCompleted, null);
		}

		/// <summary>
		///   Sets the permissions on all the files of the remote directory that match the specified search condition, asynchronously.
		/// </summary>
		/// <param name="remotePath">
		///   The path to the remote directory whose files will have the permissions applied.
		/// </param>
		/// <param name="permissions">
		///   The integer representation of a <see cref="FtpFilePermissions"/> value indicating the permissions to set on the remote files.
		/// </param>
		/// <param name="recursive">
		///   A <see cref="RecursionMode"/> value indicating whether the method should be executed recursively or not.
		/// </param>
		/// <param name="searchCondition">
		///   A <see cref="SearchCondition"/> value indicating which items will be included in the search.
		/// </param>
		/// <param name="callback">
		///   The optional <see cref="AsyncCallback"/> to invoke when the operation is completes.
		/// </param>
		/// <param name="state">
		///   A user-created object containing information about the asynchronous operation.
		/// </param>
		/// <returns>
		///   An <see cref="IAsyncResult"/> that represents the asynchronous operation.
		/// </returns>
		/// <exception cref="InvalidPathException">
		///   <paramref name="remotePath"/> is invalid and not <see cref="String.Empty"/>.
		/// </exception>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,FtpFilePermissions,RecursionMode,SearchCondition)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,FtpFilePermissions,RecursionMode,SearchCondition,AsyncCallback,Object)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,FtpFilePermissions,RecursionMode,SearchCondition,Object)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,int,RecursionMode,SearchCondition)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,int,RecursionMode,SearchCondition,Object)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,string,RecursionMode,SearchCondition,AsyncCallback,Object)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,string,RecursionMode,SearchCondition)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,string,RecursionMode,SearchCondition,Object)"/>
		/// <seealso cref="EndSetMultipleFilesPermissions"/>
		/// <seealso cref="SetMultipleFilesPermissions(string,FtpFilePermissions,RecursionMode,SearchCondition)"/>
		/// <seealso cref="SetMultipleFilesPermissions(string,int,RecursionMode,SearchCondition)"/>
		/// <seealso cref="SetMultipleFilesPermissions(string,string,RecursionMode,SearchCondition)"/>
		/// <seealso cref="SetMultipleFilesPermissionsCompleted"/>
		public IAsyncResult BeginSetMultipleFilesPermissions(string remotePath, int permissions, RecursionMode recursive, SearchCondition searchCondition, AsyncCallback callback, object state)
		{
			// An empty path is allowed. The integer permissions are not checked at this point.
			FileSystemPath.ValidateRemotePathCanBeEmpty(remotePath, "remotePath");

			// This queues under the Int32 tag, so a separate worker reads the second argument as
			// an int.
			return BeginAsyncMethodCore(callback, state, FtpMethodInfoStore.SetMultipleFilesPermissionsInt32, new object[] { remotePath, permissions, recursive, searchCondition });
		}

		/// <summary>
		///   Sets the permissions on all the files of the remote directory that match the specified search condition, asynchronously.
		/// </summary>
		/// <param name="remotePath">
		///   The path to the remote directory whose files will have the permissions applied.
		/// </param>
		/// <param name="permissions">
		///   The integer representation of a <see cref="FtpFilePermissions"/> value indicating the permissions to set on the remote files.
		/// </param>
		/// <param name="recursive">
		///   A <see cref="RecursionMode"/> value indicating whether the method should be executed recursively or not.
		/// </param>
		/// <param name="searchCondition">
		///   A <see cref="SearchCondition"/> value indicating which items will be included in the search.
		/// </param>
		/// <param name="state">
		///   A user-created object containing information about the asynchronous operation.
		/// </param>
		/// <returns>
		///   An <see cref="IAsyncResult"/> that represents the asynchronous operation.
		/// </returns>
		/// <exception cref="InvalidPathException">
		///   <paramref name="remotePath"/> is invalid and not <see cref="String.Empty"/>.
		/// </exception>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,FtpFilePermissions,RecursionMode,SearchCondition)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,FtpFilePermissions,RecursionMode,SearchCondition,AsyncCallback,Object)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,FtpFilePermissions,RecursionMode,SearchCondition,Object)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,int,RecursionMode,SearchCondition,AsyncCallback,Object)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,int,RecursionMode,SearchCondition)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,string,RecursionMode,SearchCondition,AsyncCallback,Object)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,string,RecursionMode,SearchCondition)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,string,RecursionMode,SearchCondition,Object)"/>
		/// <seealso cref="EndSetMultipleFilesPermissions"/>
		/// <seealso cref="SetMultipleFilesPermissions(string,FtpFilePermissions,RecursionMode,SearchCondition)"/>
		/// <seealso cref="SetMultipleFilesPermissions(string,int,RecursionMode,SearchCondition)"/>
		/// <seealso cref="SetMultipleFilesPermissions(string,string,RecursionMode,SearchCondition)"/>
		/// <seealso cref="SetMultipleFilesPermissionsCompleted"/>
		public IAsyncResult BeginSetMultipleFilesPermissions(string remotePath, int permissions, RecursionMode recursive, SearchCondition searchCondition, object state)
		{
			// Built-in completion handler plus the caller's state.
			return BeginSetMultipleFilesPermissions(remotePath, permissions, recursive, searchCondition, OnSetMultipleFilesPermissionsCompleted, state);
		}

		/// <summary>
		///   Sets the permissions on all the files of the remote directory that match the specified search condition, asynchronously.
		/// </summary>
		/// <param name="remotePath">
		///   The path to the remote directory whose files will have the permissions applied.
		/// </param>
		/// <param name="permissions">
		///   The integer representation of a <see cref="FtpFilePermissions"/> value indicating the permissions to set on the remote files.
		/// </param>
		/// <param name="recursive">
		///   A <see cref="RecursionMode"/> value indicating whether the method should be executed recursively or not.
		/// </param>
		/// <param name="searchCondition">
		///   A <see cref="SearchCondition"/> value indicating which items will be included in the search.
		/// </param>
		/// <returns>
		///   An <see cref="IAsyncResult"/> that represents the asynchronous operation.
		/// </returns>
		/// <exception cref="InvalidPathException">
		///   <paramref name="remotePath"/> is invalid and not <see cref="String.Empty"/>.
		/// </exception>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,FtpFilePermissions,RecursionMode,SearchCondition)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,FtpFilePermissions,RecursionMode,SearchCondition,AsyncCallback,Object)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,FtpFilePermissions,RecursionMode,SearchCondition,Object)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,int,RecursionMode,SearchCondition,AsyncCallback,Object)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,int,RecursionMode,SearchCondition,Object)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,string,RecursionMode,SearchCondition,AsyncCallback,Object)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,string,RecursionMode,SearchCondition)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,string,RecursionMode,SearchCondition,Object)"/>
		/// <seealso cref="EndSetMultipleFilesPermissions"/>
		/// <seealso cref="SetMultipleFilesPermissions(string,FtpFilePermissions,RecursionMode,SearchCondition)"/>
		/// <seealso cref="SetMultipleFilesPermissions(string,int,RecursionMode,SearchCondition)"/>
		/// <seealso cref="SetMultipleFilesPermissions(string,string,RecursionMode,SearchCondition)"/>
		/// <seealso cref="SetMultipleFilesPermissionsCompleted"/>
		public IAsyncResult BeginSetMultipleFilesPermissions(string remotePath, int permissions, RecursionMode recursive, SearchCondition searchCondition)
		{
			// Built-in completion handler with a null state.
			return BeginSetMultipleFilesPermissions(remotePath, permissions, recursive, searchCondition, OnSetMultipleFilesPermissionsCompleted, null);
		}

		/// <summary>
		///   Sets the permissions on all the files of the remote directory that match the specified search condition, asynchronously.
		/// </summary>
		/// <param name="remotePath">
		///   The path to the remote directory whose files will have the permissions applied.
		/// </param>
		/// <param name="permissions">
		///   A UNIX style permission string indicating the permissions to set on the remote files.
		/// </param>
		/// <param name="recursive">
		///   A <see cref="RecursionMode"/> value indicating whether the method should be executed recursively or not.
		/// </param>
		/// <param name="searchCondition">
		///   A <see cref="SearchCondition"/> value indicating which items will be included in the search.
		/// </param>
		/// <param name="callback">
		///   The optional <see cref="AsyncCallback"/> to invoke when the operation is completes.
		/// </param>
		/// <param name="state">
		///   A user-created object containing information about the asynchronous operation.
		/// </param>
		/// <returns>
		///   An <see cref="IAsyncResult"/> that represents the asynchronous operation.
		/// </returns>
		/// <exception cref="FormatException">
		///   <paramref name="permissions"/> is in the wrong format.
		/// </exception>
		/// <exception cref="InvalidPathException">
		///   <paramref name="remotePath"/> is invalid and not <see cref="String.Empty"/>.
		/// </exception>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,FtpFilePermissions,RecursionMode,SearchCondition)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,FtpFilePermissions,RecursionMode,SearchCondition,AsyncCallback,Object)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,FtpFilePermissions,RecursionMode,SearchCondition,Object)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,int,RecursionMode,SearchCondition)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,int,RecursionMode,SearchCondition,AsyncCallback,Object)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,int,RecursionMode,SearchCondition,Object)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,string,RecursionMode,SearchCondition,Object)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,string,RecursionMode,SearchCondition)"/>
		/// <seealso cref="EndSetMultipleFilesPermissions"/>
		/// <seealso cref="SetMultipleFilesPermissions(string,FtpFilePermissions,RecursionMode,SearchCondition)"/>
		/// <seealso cref="SetMultipleFilesPermissions(string,int,RecursionMode,SearchCondition)"/>
		/// <seealso cref="SetMultipleFilesPermissions(string,string,RecursionMode,SearchCondition)"/>
		/// <seealso cref="SetMultipleFilesPermissionsCompleted"/>
		public IAsyncResult BeginSetMultipleFilesPermissions(string remotePath, string permissions, RecursionMode recursive, SearchCondition searchCondition, AsyncCallback callback, object state)
		{
			// Only the path is validated here. The permission string is passed through unparsed to
			// the String job.
			FileSystemPath.ValidateRemotePathCanBeEmpty(remotePath, "remotePath");

			// This queues under the String tag. The argument order is the same as in the other two
			// variants.
			return BeginAsyncMethodCore(callback, state, FtpMethodInfoStore.SetMultipleFilesPermissionsString, new object[] { remotePath, permissions, recursive, searchCondition });
		}

		/// <summary>
		///   Sets the permissions on all the files of the remote directory that match the specified search condition, asynchronously.
		/// </summary>
		/// <param name="remotePath">
		///   The path to the remote directory whose files will have the permissions applied.
		/// </param>
		/// <param name="permissions">
		///   A UNIX style permission string indicating the permissions to set on the remote files.
		/// </param>
		/// <param name="recursive">
		///   A <see cref="RecursionMode"/> value indicating whether the method should be executed recursively or not.
		/// </param>
		/// <param name="searchCondition">
		///   A <see cref="SearchCondition"/> value indicating which items will be included in the search.
		/// </param>
		/// <param name="state">
		///   A user-created object containing information about the asynchronous operation.
		/// </param>
		/// <returns>
		///   An <see cref="IAsyncResult"/> that represents the asynchronous operation.
		/// </returns>
		/// <exception cref="FormatException">
		///   <paramref name="permissions"/> is in the wrong format.
		/// </exception>
		/// <exception cref="InvalidPathException">
		///   <paramref name="remotePath"/> is invalid and not <see cref="String.Empty"/>.
		/// </exception>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,FtpFilePermissions,RecursionMode,SearchCondition)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,FtpFilePermissions,RecursionMode,SearchCondition,AsyncCallback,Object)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,FtpFilePermissions,RecursionMode,SearchCondition,Object)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,int,RecursionMode,SearchCondition)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,int,RecursionMode,SearchCondition,AsyncCallback,Object)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,int,RecursionMode,SearchCondition,Object)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,string,RecursionMode,SearchCondition,AsyncCallback,Object)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,string,RecursionMode,SearchCondition)"/>
		/// <seealso cref="EndSetMultipleFilesPermissions"/>
		/// <seealso cref="SetMultipleFilesPermissions(string,FtpFilePermissions,RecursionMode,SearchCondition)"/>
		/// <seealso cref="SetMultipleFilesPermissions(string,int,RecursionMode,SearchCondition)"/>
		/// <seealso cref="SetMultipleFilesPermissions(string,string,RecursionMode,SearchCondition)"/>
		/// <seealso cref="SetMultipleFilesPermissionsCompleted"/>
		public IAsyncResult BeginSetMultipleFilesPermissions(string remotePath, string permissions, RecursionMode recursive, SearchCondition searchCondition, object state)
		{
			// Built-in completion handler plus the caller's state.
			return BeginSetMultipleFilesPermissions(remotePath, permissions, recursive, searchCondition, OnSetMultipleFilesPermissionsCompleted, state);
		}

		/// <summary>
		///   Sets the permissions on all the files of the remote directory that match the specified search condition, asynchronously.
		/// </summary>
		/// <param name="remotePath">
		///   The path to the remote directory whose files will have the permissions applied.
		/// </param>
		/// <param name="permissions">
		///   A UNIX style permission string indicating the permissions to set on the remote files.
		/// </param>
		/// <param name="recursive">
		///   A <see cref="RecursionMode"/> value indicating whether the method should be executed recursively or not.
		/// </param>
		/// <param name="searchCondition">
		///   A <see cref="SearchCondition"/> value indicating which items will be included in the search.
		/// </param>
		/// <returns>
		///   An <see cref="IAsyncResult"/> that represents the asynchronous operation.
		/// </returns>
		/// <exception cref="FormatException">
		///   <paramref name="permissions"/> is in the wrong format.
		/// </exception>
		/// <exception cref="InvalidPathException">
		///   <paramref name="remotePath"/> is invalid and not <see cref="String.Empty"/>.
		/// </exception>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,FtpFilePermissions,RecursionMode,SearchCondition)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,FtpFilePermissions,RecursionMode,SearchCondition,AsyncCallback,Object)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,FtpFilePermissions,RecursionMode,SearchCondition,Object)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,int,RecursionMode,SearchCondition)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,int,RecursionMode,SearchCondition,AsyncCallback,Object)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,int,RecursionMode,SearchCondition,Object)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,string,RecursionMode,SearchCondition,AsyncCallback,Object)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,string,RecursionMode,SearchCondition,Object)"/>
		/// <seealso cref="EndSetMultipleFilesPermissions"/>
		/// <seealso cref="SetMultipleFilesPermissions(string,FtpFilePermissions,RecursionMode,SearchCondition)"/>
		/// <seealso cref="SetMultipleFilesPermissions(string,int,RecursionMode,SearchCondition)"/>
		/// <seealso cref="SetMultipleFilesPermissions(string,string,RecursionMode,SearchCondition)"/>
		/// <seealso cref="SetMultipleFilesPermissionsCompleted"/>
		public IAsyncResult BeginSetMultipleFilesPermissions(string remotePath, string permissions, RecursionMode recursive, SearchCondition searchCondition)
		{
			// Built-in completion handler with a null state.
			return BeginSetMultipleFilesPermissions(remotePath, permissions, recursive, searchCondition, OnSetMultipleFilesPermissionsCompleted, null);
		}

		/// <summary>
		///   Ends an asynchronous <see cref="SetMultipleFilesPermissions(string,FtpFilePermissions,RecursionMode,SearchCondition)"/>,
		///     <see cref="SetMultipleFilesPermissions(string,int,RecursionMode,SearchCondition)"/> or
		///     <see cref="SetMultipleFilesPermissions(string,string,RecursionMode,SearchCondition)"/> operation.
		/// </summary>
		/// <param name="asyncResult">
		///   An <see cref="IAsyncResult"/> object that represents an asynchronous method call.
		/// </param>
		/// <exception cref="ArgumentException">
		///   <paramref name="asyncResult"/> is <see langword="null"/>.
		/// </exception>
		/// <exception cref="InvalidOperationException">
		///   <paramref name="asyncResult"/> did not originate from <see cref="BeginSetMultipleFilesPermissions(string,FtpFilePermissions,RecursionMode,SearchCondition)"/>,
		///     <see cref="BeginSetMultipleFilesPermissions(string,int,RecursionMode,SearchCondition)"/> or
		///     <see cref="BeginSetMultipleFilesPermissions(string,string,RecursionMode,SearchCondition)"/>.
		/// </exception>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,FtpFilePermissions,RecursionMode,SearchCondition)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,FtpFilePermissions,RecursionMode,SearchCondition,AsyncCallback,Object)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,FtpFilePermissions,RecursionMode,SearchCondition,Object)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,int,RecursionMode,SearchCondition)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,int,RecursionMode,SearchCondition,AsyncCallback,Object)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,int,RecursionMode,SearchCondition,Object)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,string,RecursionMode,SearchCondition)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,string,RecursionMode,SearchCondition,AsyncCallback,Object)"/>
		/// <seealso cref="BeginSetMultipleFilesPermissions(string,string,RecursionMode,SearchCondition,Object)"/>
		/// <seealso cref="EndSetMultipleFilesPermissions"/>
		/// <seealso cref="SetMultipleFilesPermissions(string,FtpFilePermissions,RecursionMode,SearchCondition)"/>
		/// <seealso cref="SetMultipleFilesPermissions(string,int,RecursionMode,SearchCondition)"/>
		/// <seealso cref="SetMultipleFilesPermissions(string,string,RecursionMode,SearchCondition)"/>
		public void EndSetMultipleFilesPermissions(IAsyncResult asyncResult)
		{
			// All three permission variants are ended with this single method tag.
			EndAsyncMethodCore(asyncResult, FtpMethodInfoStore.SetMultipleFilesPermissions);
		}

		private enum CallbackType
		{
			A,
			B,
			C
		}

		/// <summary>Server response.</summary>
		internal struct Result
		{
			/// <summary>Time difference.</summary>
			public long Offset;

			/// <summary>FTP response code.</summary>
			public FtpResponse Response;
		}
	}
}

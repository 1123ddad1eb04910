namespace Quatezo.IO;

using System;
using System.ComponentModel;
using System.IO;

/// <summary>
/// Common contract for every file system. Paths are interpreted by each implementation: relative
/// paths resolve against the working directory set by SetCurrentDirectory, and separators come from
/// DirectorySeparators.
/// </summary>
public interface IFileSystem
{
    #region Methods  // Public

    #region Cancel

    /// <summary>Returns weather a cancel request is pending.</summary>
    /// <returns>True when cancel was requested, otherwise false.</returns>
    bool IsCancelling();

    /// <summary>Cancels any asynchronous operation currently running.</summary>
    void Cancel();
    #endregion  // Cancel


    #region Files

    /// <summary>Returns whether the specified file exists.</summary>
    /// <param name="filePath">Path to file.</param>
    /// <returns>True if file exists, otherwise false.</returns>
    bool FileExists( string filePath );

    /// <summary>Renames a file on the file system.</summary>
    /// <param name="path">A path to be renamed.</param>
    /// <param name="newPath">The new name of the specified resource.</param>
    void Rename( string path, string newPath );

    /// <summary>Sets the last write time of a file or directory on the file system.</summary>
    /// <param name="path">Path to the specified file or directory.</param>
    /// <param name="lastWriteTime">The last write time to set.</param>
    void SetLastWriteTime( string path, DateTime lastWriteTime );

    /// <summary>Gets the last write time of a file or directory on the file system.</summary>
    /// <param name="path">Path to the specified file or directory.</param>
    /// <returns>The last write time of the specified file or directory.</returns>
    DateTime GetLastWriteTime( string path );

    /// <summary>Gets the size in bytes of a file.</summary>
    /// <param name="filePath">Path to the specified file.</param>
    long GetFileLength( string filePath );

    /// <summary>Gets information about a file.</summary>
    /// <param name="path">Path to the file.</param>
    IFileInfo GetFileInfo( string path );

    /// <summary>Gets information about a file.</summary>
    IFileInfo CreateFileInfo( string path, FileAttributes attrs, long size, DateTime lastWriteTime );

    /// <summary>Deletes a file on the file system.</summary>
    /// <param name="remotePath">The name of the file to be deleted.</param>
    void DeleteFile( string remotePath );

    #endregion  // Files


    #region Directories

    /// <summary>Creates a directory on the file system.</summary>
    /// <param name="path">The directory to be created.</param>
    void CreateDirectory( string path );

    /// <summary>Deletes empty directory on the file system.</summary>
    /// <param name="path">The name of the empty directory to be deleted.</param>
    void DeleteDirectory( string path );

    /// <summary>Deletes empty directory on the file system, but may also remove its contents and subdirectories recursively.</summary>
    /// <param name="path">Name of a directory to be deleted.</param>
    /// <param name="recursive">If true all files and subdirectories are being removed as well. Initial directory is removed as well.</param>
    /// <remarks>If recursive set to true not only the contents (sub-directories and files) of the specified directory are deleted but also the directory itself.</remarks>
    void DeleteDirectory( string path, bool recursive );


    /// <summary>Deletes a directory on the file system, but may remove its empty sub directories as well, and may remove files and sub directories matching the specified search pattern.</summary>
    /// <param name="path">Name of a directory to be deleted.</param>
    /// <param name="recursive">If true deletes sub directories and files matching search condition.</param>
    /// <param name="searchPattern">The search string to match against the names of files and directories.</param>
    /// <remarks>Empty sub directory are left untouched if recursive set to false.</remarks>
    void DeleteDirectory( string path, bool recursive, string searchPattern );


    /// <summary>Deletes a directory on the file system, but may remove its empty sub directories as well, and may remove files and sub directories matching the specified search condition.</summary>
    /// <param name="path">The name of a directory to be deleted.</param>
    /// <param name="recursive">Specifies how recursive deleting should work.</param>
    /// <param name="deleteEmptyDirectory">Specifies whether empty directories should be deleted if do not match the specified search condition.</param>
    /// <param name="condition">A <see cref="SearchCondition" /> object.</param>
    void DeleteDirectory( string path, RecursionMode recursive, bool deleteEmptyDirectory, SearchCondition condition );


    /// <summary>Lists directory contents.</summary>
    IFileInfoCollection ListDirectory();

    /// <summary>Returns directory contents matching the specified search condition.</summary>
    IFileInfoCollection ListDirectory( SearchCondition searchCondition );

    /// <summary>
    /// Returns directory contents matching the specified search condition,
    /// also adds all directories which are parent directories of files (or other directories being) included in the list as at least one of its child meets the search condition.
    /// </summary>
    IFileInfoCollection ListDirectory( SearchCondition searchCondition, bool alwaysIncludeDirectories );

    /// <summary>Lists directory contents.</summary>
    /// <param name="path">Directory to list.</param>
    IFileInfoCollection ListDirectory( string path );

    /// <summary>Returns directory contents matching the specified search condition.</summary>
    IFileInfoCollection ListDirectory( string path, SearchCondition condition );

    /// <summary>
    /// Returns directory contents matching the specified search condition,
    /// also adds all directories which are parent directories of files (or other directories being) included in the list as at least one of its child meets the search condition.
    /// </summary>
    IFileInfoCollection ListDirectory( string path, SearchCondition searchCondition, bool alwaysIncludeDirectories );

    /// <summary>Lists the names of files and subdirectories in a specified directory.</summary>
    /// <returns>
    /// An array of the names of files and subdirectories in the specifies directory. If there
    /// are no files or directories, a zero-element array is returned.
    /// </returns>
    string[] ListName();

    /// <summary>Lists the names of files and subdirectories in a specified directory.</summary>
    /// <returns>
    /// An array of the names of files and subdirectories in the specifies directory. If there
    /// are no files or directories, a zero-element array is returned.
    /// </returns>
    string[] ListName( string path );

    /// <summary>Performs a directory listing and returns the result as an unparsed string array.</summary>
    /// <returns>The result of a directory listing as an unparsed string array.</returns>
    string[] ListRawName();

    /// <summary>Performs a directory listing and returns the result as an unparsed string array.</summary>
    /// <returns>The result of a directory listing as an unparsed string array.</returns>
    string[] ListRawName( string path );

    /// <summary>Returns whether the directory exists.</summary>
    /// <param name="directoryPath">A directory name to check.</param>
    bool DirectoryExists( string directoryPath );

    /// <summary>Gets the size of a directory.</summary>
    /// <param name="directoryPath">Name of a directory to calculate.</param>
    long GetDirectorySize( string directoryPath );

    /// <summary>Gets the size of a directory. The size is calculated using the current filter settings.</summary>
    long GetDirectorySize( string directoryPath, bool recursive, SearchCondition searchConditions );

    /// <summary>Gets the size of a directory. Overloaded option method, the search condition consists of IncludeSubFolders and IncludeSpecialDirs.</summary>
    long GetDirectorySize( string directoryPath, bool recursive );

    /// <summary>Gets the size of a directory. Overloaded option methos, the search condition consists of IncludeSubFolders and IncludeSpecialDirs.</summary>
    /// <param name="directoryPath">Name of a directory to calculate.</param>
    /// <param name="recursive">
    /// True includes all subfolders in the scanning, False only calculates files in the
    /// specified directory.
    /// </param>
    /// <param name="searchPattern">Filemask to use during scanning (* is all files).</param>
    long GetDirectorySize( string directoryPath, bool recursive, string searchPattern );

    #endregion  // Directories


    #region Local directory operations.

    /// <summary>Returns the path to the working directory.</summary>
    string GetCurrentDirectory();

    /// <summary>Sets the working directory.</summary>
    /// <param name="path">Path to working directory.</param>
    void SetCurrentDirectory( string path );

    /// <summary>Returns whether the path is rooted.</summary>
    bool IsPathRooted( string path );

    /// <summary>Combines two strings into a path.</summary>
    /// <param name="path1">First part of the path to combine.</param>
    /// <param name="path2">Second part of the path to combine.</param>
    /// <returns>Combined path.</returns>
    string CombinePath( string path1, string path2 );

    /// <summary>Copies the specified path and normalizes the directory separators.</summary>
    string NormalizePath( string path );

    /// <summary>Gets an array of characters which are valid directory separators on that file system.</summary>
    char[] DirectorySeparators { get; }

    /// <summary>Gets an array of characters which are invalid in path or file name.</summary>
    char[] InvalidPathChars { get; }

    /// <summary>Gets the directory from a local or remote filepath.</summary>
    string GetDirectoryName( string path );

    /// <summary>Gets the filename, extension from a local or remote filepath.</summary>
    string GetFileName( string path );

    #endregion  // Local directory operations.

    #endregion  // Methods

    #region Properties

    /// <summary>
    /// Gets a unique identifier value for the FileSystem instance. This value takes the thread
    /// Id and the assembly identifier into account as well.
    /// </summary>
    int UniqueId { get; }

    /// <summary>Gets the method thread's unique identifier.</summary>
    int ThreadId { get; }

    #endregion  // Properties

    #region Thread Control

    /// <summary>Gets or sets the object used to marshal the event handler calls issued as a result of a file transfer.</summary>
    /// <returns>The <B>ISynchronizeInvoke</B> used to marshal event handler calls that are issued as a result of a file transfer.</returns>
    /// <remarks>SynchronizingObject property should be a Windows.Forms component such as a form. You can thus ensure that the event handler used to handle the callback will be called on the correct thread.</remarks>
    ISynchronizeInvoke SynchronizingObject { get; set; }

    /// <summary>Stops the asynchronous thread.</summary>
    void StopThread();

    /// <summary>Pauses the asynchronous thread.</summary>
    void PauseThread();

    /// <summary>Resumes the asynchronous thread.</summary>
    void UnpauseThread();

    /// <summary>Gets a value which indicates the thread state of the current FileSystem.</summary>
    bool IsThreadPaused();
    #endregion  // Thread Control


    #region Events

    /// <summary>Gets or sets the event fired when a file being transferred.</summary>
    event TransferConfirmEventHandler TransferConfirm;

    /// <summary>Gets or sets the event fired when progress is made.</summary>
    event FileSystemProgressEventHandler Progress;

    #region Synchronization

    /// <summary>The event associated with an asynchronous synchronization.</summary>
    event EventHandler<AsyncMethodCompletedEventArgs> SynchronizeCompleted;
    #endregion  // Synchronization


    /// <summary>Gets or sets the event fired when a file being synchronized (is changing).</summary>
    event SyncApplyingChangeEventHandler SyncApplyingChange;

    /// <summary>Gets or sets the event fired when a file being synchronized.</summary>
    event SyncSkippedChangeEventHandler SyncSkippedChange;

    /// <summary>Gets or sets the event fired when a file has been synchronized.</summary>
    event SyncAppliedChangeEventHandler SyncAppliedChange;


    /// <summary>Synchronizes directory with the local directory with two-way file transfer, compares files on the file system with the files in local directory.</summary>
    void Synchronize( string sourceDirectory, string localDirectory, bool sourceIsMaster, SyncOptions syncOptions );

    /// <summary>Synchronizes a directory in this FileSystem with a directory in another FileSystem, compares source to destination directory.</summary>
    /// <param name="destination">Destination FileSystem to synchronize with.</param>
    /// <param name="sourceDirectory">The directory to synchronize from.</param>
    /// <param name="destDirectory">The directory to synchronize with.</param>
    /// <param name="sourceIsMaster">
    /// True means async. adds, deletes and/or changes going from the source directory to the destination directory,
    /// so that the contents of the destination directory become identical.
    /// False means async. adds, deletes and/or changes going from the destination directory to the source directory,
    /// so that the contents of the source directory become identical.
    /// </param>
    /// <param name="syncOptions">Provides options used by the sync process such as SyncMode or ComparisonMode.</param>
    void Synchronize( FileSystem destination, string sourceDirectory, string destDirectory, bool sourceIsMaster, SyncOptions syncOptions );


    /// <summary>Begins synchronizing files between two directories on two file systems, asynchronously.</summary>
    /// <param name="sourceDirectory">The directory to synchronize from.</param>
    /// <param name="destDirectory">The directory to synchronize with.</param>
    /// <param name="sourceIsMaster">
    /// True means async. adds, deletes and/or changes going from the source directory to the destination directory,
    /// so that the contents of the destination directory become identical.
    /// False means async. adds, deletes and/or changes going from the destination directory to the source directory,
    /// so that the contents of the source directory become identical.
    /// </param>
    /// <param name="syncOptions">Provides options used by the sync process such as SyncMode or ComparisonMode.</param>
    /// <param name="callback">
    /// Optional <see cref="AsyncCallback" /> that can be used to call
    /// <see cref="EndSynchronize(System.IAsyncResult)" />.
    /// </param>
    /// <param name="state">An optional object that can be used to identify this async. transfer operation.</param>
    IAsyncResult BeginSynchronize( string sourceDirectory, string destDirectory, bool sourceIsMaster, SyncOptions syncOptions, AsyncCallback callback, object state );

    /// <summary>
    /// Same as the overload above, but without a completion callback; the caller waits through
    /// EndSynchronize or the SynchronizeCompleted event.
    /// </summary>
    IAsyncResult BeginSynchronize( string sourceDirectory, string destDirectory, bool sourceIsMaster, SyncOptions syncOptions, object state );

    /// <summary>
    /// Same as the overload above, with no callback and no state object.
    /// </summary>
    IAsyncResult BeginSynchronize( string sourceDirectory, string destDirectory, bool sourceIsMaster, SyncOptions syncOptions );

    /// <summary>Begins synchronizing a directory in this FileSystem with a directory in another FileSystem, compares source to destination directory.</summary>
    /// <param name="destination">Destination FileSystem to synchronize with.</param>
    /// <param name="sourceDirectory">The directory to synchronize from.</param>
    /// <param name="destDirectory">The directory to synchronize with.</param>
    /// <param name="sourceIsMaster">
    /// True means async. adds, deletes and/or changes going from the source directory to the destination directory,
    /// so that the contents of the destination directory become identical.
    /// False means async. adds, deletes and/or changes going from the destination directory to the source directory,
    /// so that the contents of the source directory become identical.
    /// </param>
    /// <param name="syncOptions">Provides options used by the sync process such as SyncMode or ComparisonMode.</param>
    /// <param name="callback">
    /// Optional <see cref="AsyncCallback" /> that can be used to call
    /// <see cref="EndSynchronize(System.IAsyncResult)" />.
    /// </param>
    /// <param name="state">An optional object that can be used to identify this async. transfer operation.</param>
    IAsyncResult BeginSynchronize( FileSystem destination, string sourceDirectory, string destDirectory, bool sourceIsMaster, SyncOptions syncOptions, AsyncCallback callback, object state );

    /// <summary>
    /// Same as the overload above, but without a completion callback; pass the returned result to
    /// EndSynchronize.
    /// </summary>
    IAsyncResult BeginSynchronize( FileSystem destination, string sourceDirectory, string destDirectory, bool sourceIsMaster, SyncOptions syncOptions, object state );

    /// <summary>
    /// Same as the overload above, with no callback and no state object.
    /// </summary>
    IAsyncResult BeginSynchronize( FileSystem destination, string sourceDirectory, string destDirectory, bool sourceIsMaster, SyncOptions syncOptions );

    /// <summary>Waits for the pending asynchronous synchronization operation to complete.</summary>
    /// <param name="asyncResult">Result object returned by a call to BeginSynchronize.</param>
    void EndSynchronize( IAsyncResult asyncResult );

    #region Async directory listing

    /// <summary>The event associated with an asynchronous directory listing.</summary>
    event EventHandler<AsyncMethodCompletedEventArgs> ListDirectoryCompleted;

    /// <summary>
    /// Starts an asynchronous listing of the path. Every IAsyncResult returned here must be passed
    /// exactly once to EndListDirectory on this instance, which returns the collection.
    /// </summary>
    IAsyncResult BeginListDirectory( string path, AsyncCallback callback, object state );
    IAsyncResult BeginListDirectory( string path, object state );
    IAsyncResult BeginListDirectory( string path );
    /// <summary>
    /// The overloads without a path list the current working directory, as ListDirectory() does.
    /// </summary>
    IAsyncResult BeginListDirectory( AsyncCallback callback, object state );
    IAsyncResult BeginListDirectory( object state );
    IAsyncResult BeginListDirectory();

    /// <summary>
    /// Waits for the listing to finish and returns its result. It accepts only results returned by
    /// BeginListDirectory on the same object.
    /// </summary>
    IFileInfoCollection EndListDirectory( IAsyncResult asyncResult );
    #endregion  // Async directory listing
    #endregion  // Events
}

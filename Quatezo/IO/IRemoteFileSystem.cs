/*
 * Declares the contract for a file system reached over a network connection. It adds connection,
 * authentication, keep-alive and file-transfer operations to the IFileSystem members it inherits.
 * Most operations come in two forms. One is a blocking call. The other is a Begin/End pair in the
 * .NET asynchronous programming model, where the IAsyncResult returned by a Begin call is handed
 * to the matching End call, and a Completed event of AsyncMethodCompletedEventArgs is declared
 * beside each group. Batch transfers that take threads and waitForThreads return an array of
 * SourceDestinationFileSystemsPair, while the other batch forms return nothing.
 */
using System;
using System.IO;
using Quatezo.Net;
using System.Threading;
using Quatezo.IO;
using System.Text;

namespace Quatezo.IO
{
    /// <summary>
    /// Implementers must also supply Dispose through IDisposable, and the Disposed value of
    /// RemoteFileSystemState gives them a state to report once that has happened.
    /// </summary>
    public interface IRemoteFileSystem : IFileSystem, IDisposable
	{
        #region Public events

        /// <summary>
        /// This event belongs to the keep-alive group, and every later asynchronous group follows
        /// the same event, Begin overloads, End shape.
        /// </summary>
        event EventHandler<AsyncMethodCompletedEventArgs> KeepAliveCompleted;

        /// <summary>
        /// This is the fullest keep-alive overload; the two below drop the callback and then the
        /// state as well. Keep the IAsyncResult it returns, because EndKeepAlive needs that exact
        /// object.
        /// </summary>
        IAsyncResult BeginKeepAlive(AsyncCallback callback, object state);

        IAsyncResult BeginKeepAlive(object state);

        IAsyncResult BeginKeepAlive();

        /// <summary>
        /// Returns void, matching the void KeepAlive so that both forms report nothing but success
        /// or an exception.
        /// </summary>
        void EndKeepAlive(IAsyncResult asyncResult);

        /// <summary>
        /// Declared for the connect operation, which has six Begin overloads: with or without a
        /// port, each in three callback and state variants.
        /// </summary>
        event EventHandler<AsyncMethodCompletedEventArgs> ConnectCompleted;

        IAsyncResult BeginConnect(string serverName, AsyncCallback callback, object state);

        /// <summary>
        /// Overload resolution matters here: BeginConnect("host", 21) binds to the serverName,
        /// serverPort form at 37, because an int argument matches int exactly and beats conversion
        /// to object. An int passed intended as state is therefore taken as a port.
        /// </summary>
        IAsyncResult BeginConnect(string serverName, object state);

        IAsyncResult BeginConnect(string serverName);

        /// <summary>
        /// The port is an int with no range enforced by the signature, so any checking of values
        /// such as zero or negatives belongs to the implementing class.
        /// </summary>
        IAsyncResult BeginConnect(string serverName, int serverPort, AsyncCallback callback, object state);

        IAsyncResult BeginConnect(string serverName, int serverPort, object state);

        IAsyncResult BeginConnect(string serverName, int serverPort);

        /// <summary>
        /// Returns void, like the synchronous Connect overloads.
        /// </summary>
        void EndConnect(IAsyncResult asyncResult);

        event EventHandler<AsyncMethodCompletedEventArgs> DisconnectCompleted;

        /// <summary>
        /// The disconnect group takes no arguments beyond the usual callback and state, mirroring
        /// the parameterless Disconnect.
        /// </summary>
        IAsyncResult BeginDisconnect(AsyncCallback callback, object state);

        IAsyncResult BeginDisconnect(object state);

        IAsyncResult BeginDisconnect();

        void EndDisconnect(IAsyncResult asyncResult);

        /// <summary>
        /// Declared for the authenticate operation, whose Begin overloads take the same userName
        /// and password pair as the synchronous Authenticate at 303.
        /// </summary>
        event EventHandler<AsyncMethodCompletedEventArgs> AuthenticateCompleted;

        /// <summary>
        /// Both credentials are plain strings, and their order is userName first, then password;
        /// swapping them compiles without error.
        /// </summary>
        IAsyncResult BeginAuthenticate(string userName, string password, AsyncCallback callback, object state);

        IAsyncResult BeginAuthenticate(string userName, string password, object state);

        IAsyncResult BeginAuthenticate(string userName, string password);

        /// <summary>
        /// Returns void, like Authenticate.
        /// </summary>
        void EndAuthenticate(IAsyncResult asyncResult);

        /// <summary>
        /// Declared for the single-file download group, whose Begin overloads vary by destination
        /// type (Stream or local path string) and by whether offsets are given.
        /// </summary>
        event EventHandler<AsyncMethodCompletedEventArgs> DownloadFileCompleted;

        /// <summary>
        /// With a Stream destination the caller owns the stream; the signature gives no Dispose
        /// duty to the callee.
        /// </summary>
        IAsyncResult BeginDownloadFile(string remotePath, Stream outputStream, AsyncCallback callback, object state);

        IAsyncResult BeginDownloadFile(string remotePath, Stream outputStream, object state);

        IAsyncResult BeginDownloadFile(string remotePath, Stream outputStream);

        /// <summary>
        /// Here the destination is a local path string instead of a Stream. A string as the second
        /// argument picks this family and a Stream picks the one at 63.
        /// </summary>
        IAsyncResult BeginDownloadFile(string remotePath, string localPath, AsyncCallback callback, object state);

        IAsyncResult BeginDownloadFile(string remotePath, string localPath, object state);

        IAsyncResult BeginDownloadFile(string remotePath, string localPath);

        /// <summary>
        /// The Stream form takes only remoteOffset, while the path form at 81 takes remoteOffset
        /// and localOffset.
        /// </summary>
        IAsyncResult BeginDownloadFile(string remotePath, Stream outputStream, long remoteOffset, AsyncCallback callback, object state);

        IAsyncResult BeginDownloadFile(string remotePath, Stream outputStream, long remoteOffset, object state);

        IAsyncResult BeginDownloadFile(string remotePath, Stream outputStream, long remoteOffset);

        /// <summary>
        /// Both offsets are long, in the order remoteOffset then localOffset; the compiler cannot
        /// catch a positional swap, so named arguments are the safer way to call this.
        /// </summary>
        IAsyncResult BeginDownloadFile(string remotePath, string localPath, long remoteOffset, long localOffset, AsyncCallback callback, object state);

        IAsyncResult BeginDownloadFile(string remotePath, string localPath, long remoteOffset, long localOffset, object state);

        IAsyncResult BeginDownloadFile(string remotePath, string localPath, long remoteOffset, long localOffset);

        /// <summary>
        /// Returns a long, the same type the synchronous DownloadFile overloads return, so both
        /// forms report the same kind of value.
        /// </summary>
        long EndDownloadFile(IAsyncResult asyncResult);

        /// <summary>
        /// Declared for the single-file upload group, which mirrors the download group with the
        /// source and destination roles reversed.
        /// </summary>
        event EventHandler<AsyncMethodCompletedEventArgs> UploadFileCompleted;

        /// <summary>
        /// The source comes first here, as a Stream, and the remote path comes second, which is the
        /// reverse of the download signatures.
        /// </summary>
        IAsyncResult BeginUploadFile(Stream sourceStream, string remotePath, AsyncCallback callback, object state);

        IAsyncResult BeginUploadFile(Stream sourceStream, string remotePath, object state);

        IAsyncResult BeginUploadFile(Stream sourceStream, string remotePath);

        /// <summary>
        /// A local path string replaces the Stream, and the argument order stays source then
        /// remotePath.
        /// </summary>
        IAsyncResult BeginUploadFile(string localPath, string remotePath, AsyncCallback callback, object state);

        IAsyncResult BeginUploadFile(string localPath, string remotePath, object state);

        IAsyncResult BeginUploadFile(string localPath, string remotePath);

        /// <summary>
        /// The Stream form has remoteOffset and length but no local offset parameter.
        /// </summary>
        IAsyncResult BeginUploadFile(Stream sourceStream, string remotePath, long remoteOffset, long length, AsyncCallback callback, object state);

        IAsyncResult BeginUploadFile(Stream sourceStream, string remotePath, long remoteOffset, long length, object state);

        IAsyncResult BeginUploadFile(Stream sourceStream, string remotePath, long remoteOffset, long length);

        /// <summary>
        /// Three long parameters in the order localOffset, remoteOffset, length. For example,
        /// passing 0, 100, 50 as written binds localOffset=0, remoteOffset=100 and length=50. Any
        /// reordering still compiles, so name the arguments.
        /// </summary>
        IAsyncResult BeginUploadFile(string localPath, string remotePath, long localOffset, long remoteOffset, long length, AsyncCallback callback, object state);

        IAsyncResult BeginUploadFile(string localPath, string remotePath, long localOffset, long remoteOffset, long length, object state);

        IAsyncResult BeginUploadFile(string localPath, string remotePath, long localOffset, long remoteOffset, long length);

        /// <summary>
        /// Returns a long, like the synchronous UploadFile overloads.
        /// </summary>
        long EndUploadFile(IAsyncResult asyncResult);

        /// <summary>
        /// This and the two events below cover the batch operations; unlike the single-file groups,
        /// they are declared together ahead of their Begin methods.
        /// </summary>
        event EventHandler<AsyncMethodCompletedEventArgs> UploadFilesCompleted;

        event EventHandler<AsyncMethodCompletedEventArgs> DownloadFilesCompleted;

        event EventHandler<AsyncMethodCompletedEventArgs> MoveFilesCompleted;

        /// <summary>
        /// A TransferOptions argument picks this family. The overloads at 141 take a string
        /// searchPattern in the same position instead.
        /// </summary>
        IAsyncResult BeginUploadFiles(string localPath, string remoteDirectoryPath, TransferOptions transferOptions, AsyncCallback callback, object state);

        IAsyncResult BeginUploadFiles(string localPath, string remoteDirectoryPath, TransferOptions transferOptions, object state);

        IAsyncResult BeginUploadFiles(string localPath, string remoteDirectoryPath, TransferOptions transferOptions);

        /// <summary>
        /// This form names the files to send as string names, with the directory given separately
        /// as localDirectoryPath.
        /// </summary>
        IAsyncResult BeginUploadFiles(string localDirectoryPath, string[] localFiles, string remoteDirectoryPath, TransferOptions transferOptions, AsyncCallback callback, object state);

        IAsyncResult BeginUploadFiles(string localDirectoryPath, string[] localFiles, string remoteDirectoryPath, TransferOptions transferOptions, object state);

        IAsyncResult BeginUploadFiles(string localDirectoryPath, string[] localFiles, string remoteDirectoryPath, TransferOptions transferOptions);

        /// <summary>
        /// This is the same as 129, but the files are given as IFileInfo objects instead of names.
        /// </summary>
        IAsyncResult BeginUploadFiles(string localDirectoryPath, IFileInfo[] localFiles, string remoteDirectoryPath, TransferOptions transferOptions, AsyncCallback callback, object state);

        IAsyncResult BeginUploadFiles(string localDirectoryPath, IFileInfo[] localFiles, string remoteDirectoryPath, TransferOptions transferOptions, object state);

        IAsyncResult BeginUploadFiles(string localDirectoryPath, IFileInfo[] localFiles, string remoteDirectoryPath, TransferOptions transferOptions);

        /// <summary>
        /// This form filters by a string searchPattern in place of TransferOptions. It has no
        /// explicit file list.
        /// </summary>
        IAsyncResult BeginUploadFiles(string localDirectoryPath, string remoteDirectoryPath, string searchPattern, AsyncCallback callback, object state);

        IAsyncResult BeginUploadFiles(string localDirectoryPath, string remoteDirectoryPath, string searchPattern, object state);

        IAsyncResult BeginUploadFiles(string localDirectoryPath, string remoteDirectoryPath, string searchPattern);

        /// <summary>
        /// Returns void, like the void UploadFiles overloads; the thread-returning pair array is
        /// only available from the synchronous forms.
        /// </summary>
        void EndUploadFiles(IAsyncResult asyncResult);

        /// <summary>
        /// The batch download group mirrors the batch upload group, with remote and local paths
        /// swapped in position.
        /// </summary>
        IAsyncResult BeginDownloadFiles(string remotePath, string localDirectoryPath, TransferOptions transferOptions, AsyncCallback callback, object state);

        IAsyncResult BeginDownloadFiles(string remotePath, string localDirectoryPath, TransferOptions transferOptions, object state);

        IAsyncResult BeginDownloadFiles(string remotePath, string localDirectoryPath, TransferOptions transferOptions);

        IAsyncResult BeginDownloadFiles(string remoteDirectoryPath, string[] remoteFiles, string localDirectoryPath, TransferOptions transferOptions, AsyncCallback callback, object state);

        IAsyncResult BeginDownloadFiles(string remoteDirectoryPath, string[] remoteFiles, string localDirectoryPath, TransferOptions transferOptions, object state);

        IAsyncResult BeginDownloadFiles(string remoteDirectoryPath, string[] remoteFiles, string localDirectoryPath, TransferOptions transferOptions);

        IAsyncResult BeginDownloadFiles(string remoteDirectoryPath, IFileInfo[] remoteFiles, string localDirectoryPath, TransferOptions transferOptions, AsyncCallback callback, object state);

        IAsyncResult BeginDownloadFiles(string remoteDirectoryPath, IFileInfo[] remoteFiles, string localDirectoryPath, TransferOptions transferOptions, object state);

        IAsyncResult BeginDownloadFiles(string remoteDirectoryPath, IFileInfo[] remoteFiles, string localDirectoryPath, TransferOptions transferOptions);

        IAsyncResult BeginDownloadFiles(string remoteDirectoryPath, string localDirectoryPath, string searchPattern, AsyncCallback callback, object state);

        IAsyncResult BeginDownloadFiles(string remoteDirectoryPath, string localDirectoryPath, string searchPattern, object state);

        IAsyncResult BeginDownloadFiles(string remoteDirectoryPath, string localDirectoryPath, string searchPattern);

        /// <summary>
        /// Returns void; EndDownloadFiles receives the result of any BeginDownloadFiles overload.
        /// </summary>
        void EndDownloadFiles(IAsyncResult asyncResult);

        /// <summary>
        /// In both paths the move group is named for the remote side, and no FileSystem parameter
        /// is taken, so source and destination are on the same connection.
        /// </summary>
        IAsyncResult BeginMoveFiles(string remoteDirectoryPath, string destinationRemoteDirectoryPath, TransferOptions options, AsyncCallback callback, object state);

        IAsyncResult BeginMoveFiles(string remoteDirectoryPath, string destinationRemoteDirectoryPath, TransferOptions options, object state);

        IAsyncResult BeginMoveFiles(string remoteDirectoryPath, string destinationRemoteDirectoryPath, TransferOptions options);

        IAsyncResult BeginMoveFiles(string remoteDirectoryPath, string destinationRemoteDirectoryPath, string searchPattern, AsyncCallback callback, object state);

        IAsyncResult BeginMoveFiles(string remoteDirectoryPath, string destinationRemoteDirectoryPath, string searchPattern, object state);

        /// <summary>
        /// A string third argument binds here rather than to the object-state form at 201, because
        /// string is more specific than object. A string meant as state is therefore taken as a
        /// search pattern.
        /// </summary>
        IAsyncResult BeginMoveFiles(string remoteDirectoryPath, string destinationRemoteDirectoryPath, string searchPattern);

        /// <summary>
        /// An explicit list of IFileInfo items to move, with options. Note that the list sits
        /// between the two directory paths.
        /// </summary>
        IAsyncResult BeginMoveFiles(string remoteDirectoryPath, IFileInfo[] remoteFilesToTransfer, string destinationRemoteDirectoryPath, TransferOptions options, AsyncCallback callback, object state);

        IAsyncResult BeginMoveFiles(string remoteDirectoryPath, IFileInfo[] remoteFilesToTransfer, string destinationRemoteDirectoryPath, TransferOptions options, object state);

        IAsyncResult BeginMoveFiles(string remoteDirectoryPath, IFileInfo[] remoteFilesToTransfer, string destinationRemoteDirectoryPath, TransferOptions options);

        IAsyncResult BeginMoveFiles(string remoteDirectoryPath, string[] remoteFilesToTransfer, string destinationRemoteDirectoryPath, TransferOptions options, AsyncCallback callback, object state);

        IAsyncResult BeginMoveFiles(string remoteDirectoryPath, string[] remoteFilesToTransfer, string destinationRemoteDirectoryPath, TransferOptions options, object state);

        IAsyncResult BeginMoveFiles(string remoteDirectoryPath, string[] remoteFilesToTransfer, string destinationRemoteDirectoryPath, TransferOptions options);

        /// <summary>
        /// This is the shortest option-free move form; it takes neither TransferOptions nor a
        /// search pattern.
        /// </summary>
        IAsyncResult BeginMoveFiles(string remoteDirectoryPath, string destinationRemoteDirectoryPath, AsyncCallback callback, object state);

        IAsyncResult BeginMoveFiles(string remoteDirectoryPath, string destinationRemoteDirectoryPath, object state);

        IAsyncResult BeginMoveFiles(string remoteDirectoryPath, string destinationRemoteDirectoryPath);

        /// <summary>
        /// Returns void, so the async move gives back no pair array, unlike the threaded MoveFiles
        /// forms.
        /// </summary>
        void EndMoveFiles(IAsyncResult asyncResult);

        #endregion

        #region Public properties

        /// <summary>
        /// This property is get-only, as are the IsBusy and IsAuthenticated flags below, so only
        /// the implementing class changes them, presumably as operations run.
        /// </summary>
        bool IsConnected
		{
			get;
		}

        bool IsBusy
        {
            get;
        }

        bool IsAuthenticated
        {
            get;
        }

        /// <summary>
        /// This and ServerPort are get-only and expose the values the connection uses; callers set
        /// them only through Connect or BeginConnect.
        /// </summary>
        string ServerName
        {
            get;
        }

        int ServerPort
        {
            get;
        }

        /// <summary>
        /// This is get-only, and Authenticate or BeginAuthenticate is the public way to supply it.
        /// </summary>
        string UserName
        {
            get;
        }

        /// <summary>
        /// Gets or sets a maximum download speed in bytes.
        /// </summary>
        int MaxDownloadSpeed
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a maximum upload speed in bytes.
        /// </summary>
        int MaxUploadSpeed
        {
            get;
            set;
        }

        /// <summary>
        /// A settable FileTransferType that callers may change between operations.
        /// </summary>
        FileTransferType TransferType
        {
            get;
            set;
        }

        /// <summary>
        /// A get-only RemoteFileSystemState. Several enum names share numbers, for example Idle and
        /// Ready are both 3, so compare by value, not by name string.
        /// </summary>
        RemoteFileSystemState State
        {
            get;
        }

        /// <summary>
        /// Settable as an int; its unit is not fixed by this interface.
        /// </summary>
        int Timeout
        {
            get;
            set;
        }

        /// <summary>
        /// A settable System.Text.Encoding, kept with the connection settings above.
        /// </summary>
        Encoding Encoding
        {
            get;
            set;
        }
        
        #endregion

		#region Public methods

        /// <summary>
        /// This is the blocking counterpart of BeginKeepAlive/EndKeepAlive.
        /// </summary>
        void KeepAlive();

		/// <summary>
		/// Connects to a specified server.
		/// </summary>
		/// <param name="serverName">Name of server to connect to. Either computer name or IP address.</param>
		void Connect(string serverName);

		/// <summary>
		/// This blocking Connect takes a server name and port, matching BeginConnect(serverName,
		/// serverPort).
		/// </summary>
		void Connect(string server, int port);

        /// <summary>
        /// A params object[] form with no typed parameters, so type and count checks fall to the
        /// implementing class. Its argument has the same type as the result of
        /// GetConnectionParameters.
        /// </summary>
        void Connect(params object[] parameters);

        /// <summary>
		/// Closes opened connection to a remote server.
		/// </summary>
		void Disconnect();

        /// <summary>
        /// Blocking authentication with typed credentials, matching BeginAuthenticate.
        /// </summary>
        void Authenticate(string userName, string password);

        /// <summary>
        /// An untyped params form, paired by type with GetAuthenticationParameters at 309.
        /// </summary>
        void Authenticate(params object[] parameters);

        /// <summary>
        /// Returns object[], the same type Connect(params object[]) accepts.
        /// </summary>
        object[] GetConnectionParameters();

        /// <summary>
        /// Returns object[], the same type Authenticate(params object[]) accepts.
        /// </summary>
        object[] GetAuthenticationParameters();

        /// <summary>
        /// Gets a difference between the times of local machine and remote server.
        /// </summary>
        /// <returns>A time difference.</returns>
		TimeSpan GetServerTimeDifference();

        /// <summary>
        /// Uses the RemoteFileSystemStateChangedEventHandler delegate, which takes a
        /// RemoteFileSystemStateChangedEventArgs.
        /// </summary>
        event RemoteFileSystemStateChangedEventHandler StateChanged;
        
        /// <summary>
        /// Uses CommandResponseEventHandler, a delegate separate from the
        /// AsyncMethodCompletedEventArgs events above.
        /// </summary>
        event CommandResponseEventHandler CommandResponse;

        /// <summary>
        /// Uploads a file to a remote server.
        /// </summary>
        /// <param name="sourceStream">An input stream.</param>
        /// <param name="remotePath">A remote file path.</param>
        long UploadFile(Stream sourceStream, string remotePath);

        /// <summary>
        /// Uploads a file to a remote server.
        /// </summary>
        /// <param name="localPath">A local path of source file.</param>
        /// <param name="remotePath">A remote path of destination file.</param>
        long UploadFile(string localPath, string remotePath);

        /// <summary>
        /// The blocking counterpart of the Stream upload at 103, with the same remoteOffset, length
        /// order.
        /// </summary>
        long UploadFile(Stream sourceStream, string remotePath, long remoteOffset, long length);

        /// <summary>
        /// The blocking counterpart of 109. Keep the localOffset, remoteOffset, length order when
        /// calling positionally.
        /// </summary>
        long UploadFile(string localPath, string remotePath, long localOffset, long remoteOffset, long length);

        /// <summary>
        /// Returns a Stream for a remote path instead of copying from a source the caller supplies.
        /// </summary>
        Stream GetUploadStream(string remotePath);

        /// <summary>
		/// Receives a file from a server.
		/// </summary>
		/// <param name="remotePath">A relevant path of file relative to the working directory.</param>
		/// <param name="outputStream">A reference to the receiving destination (Stream object, HTTP stream, FTP stream).</param>
        long DownloadFile(string remotePath, Stream outputStream, long remoteOffset);

        /// <summary>
        /// The blocking counterpart of 81, with remoteOffset before localOffset.
        /// </summary>
        long DownloadFile(string remotePath, string localPath, long remoteOffset, long localOffset);

		/// <summary>
		/// Receives a file from a server.
		/// </summary>
		/// <param name="remotePath">A relevant path of file relative to the working directory.</param>
		/// <param name="outputStream">A reference to the receiving destination (Stream object, HTTP stream, FTP stream).</param>
        long DownloadFile(string remotePath, Stream outputStream);

		/// <summary>
		/// Receives a file from a server.
		/// </summary>
		/// <param name="remotePath">A relevant path of file relative to the working directory.</param>
		/// <param name="localPath">A destination.</param>
        long DownloadFile(string remotePath, string localPath);

        /// <summary>
        /// The download-side partner of GetUploadStream; it yields a Stream instead of writing to
        /// one the caller supplies.
        /// </summary>
        Stream GetDownloadStream(string remotePath);

        /// <summary>
        /// The destination is a concrete FileSystem, not the IFileSystem interface, so only that
        /// type or its subclasses can be passed here.
        /// </summary>
        void DownloadFiles(string remoteDirectoryPath, IFileInfo[] remoteFilesToTransfer, FileSystem destinationFileSystem, string destinationDirectoryPath, TransferOptions options);

        void DownloadFiles(string remoteDirectoryPath, string[] remoteFilesToTransfer, FileSystem destinationFileSystem, string destinationDirectoryPath, TransferOptions options);

        /// <summary>
        /// Adds threads and waitForThreads and returns an array of SourceDestinationFileSystemsPair
        /// in place of void.
        /// </summary>
        SourceDestinationFileSystemsPair[] DownloadFiles(string remoteDirectoryPath, IFileInfo[] remoteFilesToTransfer, FileSystem destinationFileSystem, string destinationDirectoryPath, TransferOptions options, int threads, bool waitForThreads);

        SourceDestinationFileSystemsPair[] DownloadFiles(string remoteDirectoryPath, string[] remoteFilesToTransfer, FileSystem destinationFileSystem, string destinationDirectoryPath, TransferOptions options, int threads, bool waitForThreads);

        void DownloadFiles(string remoteDirectoryPath, IFileInfo[] remoteFilesToTransfer, string localDirectoryPath, TransferOptions options);

        void DownloadFiles(string remoteDirectoryPath, string[] remoteFilesToTransfer, string localDirectoryPath, TransferOptions options);

        /// <summary>
        /// This threaded form has no TransferOptions or file list, only the two directory paths.
        /// </summary>
        SourceDestinationFileSystemsPair[] DownloadFiles(string remoteDirectoryPath, string localDirectoryPath, int threads, bool waitForThreads);

        SourceDestinationFileSystemsPair[] DownloadFiles(string remoteDirectoryPath, IFileInfo[] remoteFilesToTransfer, string localDirectoryPath, TransferOptions options, int threads, bool waitForThreads);

        SourceDestinationFileSystemsPair[] DownloadFiles(string remoteDirectoryPath, string[] remoteFilesToTransfer, string localDirectoryPath, TransferOptions options, int threads, bool waitForThreads);

        /// <summary>
        /// Takes TransferOptions without a file list or search pattern.
        /// </summary>
        void DownloadFiles(string remoteDirectoryPath, string localDirectoryPath, TransferOptions options);

        /// <summary>
		/// Receives a batch of files.
		/// </summary>
		/// <param name="remoteDirectoryPath"></param>
		/// <param name="localDirectoryPath"></param>
		/// <param name="searchPattern"></param>
        void DownloadFiles(string remoteDirectoryPath, string localDirectoryPath, string searchPattern);

        /// <summary>
        /// Receives a batch of files.
        /// </summary>
        /// <param name="remoteDirectoryPath"></param>
        /// <param name="localDirectoryPath"></param>
        /// <param name="recursive"></param>
        /// <param name="fileExistsResolveAction"></param>
        /// <param name="symlinksResolveAction"></param>
        void DownloadFiles(string remoteDirectoryPath, string localDirectoryPath, bool recursive, FileExistsResolveAction fileExistsResolveAction, SymlinksResolveAction symlinksResolveAction);

        /// <summary>
        /// Receives a batch of files.
        /// </summary>
        /// <param name="remoteDirectoryPath"></param>
        /// <param name="localDirectoryPath"></param>
        void DownloadFiles(string remoteDirectoryPath, string localDirectoryPath);

        /// <summary>
        /// The threaded counterpart of 384, returning the pair array.
        /// </summary>
        SourceDestinationFileSystemsPair[] DownloadFiles(string remoteDirectoryPath, string localDirectoryPath, TransferOptions options, int threads, bool waitForThreads);

		/// <summary>
		/// Directory-level download. The forms below add TransferOptions, a bool recursive, or a
		/// FileSystem destination.
		/// </summary>
		void DownloadDirectory(string remoteDirectoryPath, string localDirectoryPath);

        void DownloadDirectory(string remoteDirectoryPath, string localDirectoryPath, TransferOptions options);

        void DownloadDirectory(string remoteDirectoryPath, string localDirectoryPath, bool recursive);

		/// <summary>
		/// A FileSystem destination replaces the local path, as in the DownloadFiles forms at 366.
		/// </summary>
		void DownloadDirectory(string remoteDirectoryPath, FileSystem destinationFileSystem, string destinationDirectoryPath);

        void DownloadDirectory(string remoteDirectoryPath, FileSystem destinationFileSystem, string destinationDirectoryPath, TransferOptions options);
        
        void DownloadDirectory(string remoteDirectoryPath, FileSystem destinationFileSystem, string destinationDirectoryPath, bool recursive);
        
        /// <summary>
        /// A bool recursive followed by a bool waitForThreads, with an int between them. Positional
        /// calls must keep this order.
        /// </summary>
        SourceDestinationFileSystemsPair[] DownloadDirectory(string remoteDirectoryPath, string localDirectoryPath, bool recursive, int threads, bool waitForThreads);

        SourceDestinationFileSystemsPair[] DownloadDirectory(string remoteDirectoryPath, string localDirectoryPath, TransferOptions options, int threads, bool waitForThreads);

        SourceDestinationFileSystemsPair[] DownloadDirectory(string remoteDirectoryPath, FileSystem destinationFileSystem, string destinationDirectoryPath, bool recursive, int threads, bool waitForThreads);

        SourceDestinationFileSystemsPair[] DownloadDirectory(string remoteDirectoryPath, FileSystem destinationFileSystem, string destinationDirectoryPath, TransferOptions options, int threads, bool waitForThreads);

        /// <summary>
        /// The upload counterpart of 366; here the concrete FileSystem is the source.
        /// </summary>
        void UploadFiles(FileSystem sourceFileSystem, string sourceDirectoryPath, IFileInfo[] sourceFilesToTransfer, string remoteDirectoryPath, TransferOptions options);

        void UploadFiles(FileSystem sourceFileSystem, string sourceDirectoryPath, string[] sourceFilesToTransfer, string remoteDirectoryPath, TransferOptions options);

        SourceDestinationFileSystemsPair[] UploadFiles(FileSystem sourceFileSystem, string sourceDirectoryPath, IFileInfo[] sourceFilesToTransfer, string remoteDirectoryPath, TransferOptions options, int threads, bool waitForThreads);

        SourceDestinationFileSystemsPair[] UploadFiles(FileSystem sourceFileSystem, string sourceDirectoryPath, string[] sourceFilesToTransfer, string remoteDirectoryPath, TransferOptions options, int threads, bool waitForThreads);

        /// <summary>
        /// The local-path forms take the source as a directory string and file list, without a
        /// FileSystem.
        /// </summary>
        void UploadFiles(string localDirectoryPath, IFileInfo[] localFilesToTransfer, string remoteDirectoryPath, TransferOptions options);

        void UploadFiles(string localDirectoryPath, string[] localFilesToTransfer, string remoteDirectoryPath, TransferOptions options);

        SourceDestinationFileSystemsPair[] UploadFiles(string localDirectoryPath, IFileInfo[] localFilesToTransfer, string remoteDirectoryPath, TransferOptions options, int threads, bool waitForThreads);

        SourceDestinationFileSystemsPair[] UploadFiles(string localDirectoryPath, string[] localFilesToTransfer, string remoteDirectoryPath, TransferOptions options, int threads, bool waitForThreads);

        /// <summary>
        /// The TransferOptions form with no file list, like 384 on the download side.
        /// </summary>
        void UploadFiles(string localDirectoryPath, string remoteDirectoryPath, TransferOptions options);

        SourceDestinationFileSystemsPair[] UploadFiles(string localDirectoryPath, string remoteDirectoryPath, TransferOptions options, int threads, bool waitForThreads);

        /// <summary>
        /// Sends a batch of files.
        /// </summary>
        /// <param name="localDirectoryPath"></param>
        /// <param name="remoteDirectoryPath"></param>
        /// <param name="searchPattern"></param>
        void UploadFiles(string localDirectoryPath, string remoteDirectoryPath, string searchPattern);

        /// <summary>
        /// Sends a batch of files.
        /// </summary>
        /// <param name="localDirectoryPath"></param>
        /// <param name="remoteDirectoryPath"></param>
        /// <param name="recursive"></param>
        /// <param name="fileExistsResolveAction"></param>
        /// <param name="symlinksResolveAction"></param>
        void UploadFiles(string localDirectoryPath, string remoteDirectoryPath, bool recursive, FileExistsResolveAction fileExistsResolveAction, SymlinksResolveAction symlinksResolveAction);
        
        /// <summary>
		/// Sends a batch of files.
		/// </summary>
		/// <param name="localDirectoryPath"></param>
		/// <param name="remoteDirectoryPath"></param>
        void UploadFiles(string localDirectoryPath, string remoteDirectoryPath);

        /// <summary>
        /// Threaded, with no TransferOptions, matching 378 on the download side.
        /// </summary>
        SourceDestinationFileSystemsPair[] UploadFiles(string localDirectoryPath, string remoteDirectoryPath, int threads, bool waitForThreads);

        /// <summary>
        /// The only input is the local directory; there is no remote directory parameter in this
        /// form or the next.
        /// </summary>
        void UploadDirectory(string localDirectoryPath);

        void UploadDirectory(string localDirectoryPath, bool recursive);

        void UploadDirectory(string localDirectoryPath, string remoteDirectoryPath);

        void UploadDirectory(string localDirectoryPath, string remoteDirectoryPath, bool recursive);

        void UploadDirectory(string localDirectoryPath, string remoteDirectoryPath, TransferOptions options);

        /// <summary>
        /// This form uses a FileSystem source with no remote directory argument.
        /// </summary>
        void UploadDirectory(FileSystem sourceFileSystem, string sourceDirectoryPath);

        void UploadDirectory(FileSystem sourceFileSystem, string sourceDirectoryPath, bool recursive);

        void UploadDirectory(FileSystem sourceFileSystem, string sourceDirectoryPath, string remoteDirectoryPath);

        void UploadDirectory(FileSystem sourceFileSystem, string sourceDirectoryPath, string remoteDirectoryPath, bool recursive);

        void UploadDirectory(FileSystem sourceFileSystem, string sourceDirectoryPath, string remoteDirectoryPath, TransferOptions options);

        /// <summary>
        /// Two bools, recursive and waitForThreads, sit on either side of the int threads; swapping
        /// them compiles.
        /// </summary>
        SourceDestinationFileSystemsPair[] UploadDirectory(string localDirectoryPath, bool recursive, int threads, bool waitForThreads);

        SourceDestinationFileSystemsPair[] UploadDirectory(string localDirectoryPath, string remoteDirectoryPath, bool recursive, int threads, bool waitForThreads);

        SourceDestinationFileSystemsPair[] UploadDirectory(string localDirectoryPath, string remoteDirectoryPath, TransferOptions options, int threads, bool waitForThreads);

        SourceDestinationFileSystemsPair[] UploadDirectory(FileSystem sourceFileSystem, string sourceDirectoryPath, bool recursive, int threads, bool waitForThreads);

        SourceDestinationFileSystemsPair[] UploadDirectory(FileSystem sourceFileSystem, string sourceDirectoryPath, string remoteDirectoryPath, bool recursive, int threads, bool waitForThreads);

        SourceDestinationFileSystemsPair[] UploadDirectory(FileSystem sourceFileSystem, string sourceDirectoryPath, string remoteDirectoryPath, TransferOptions options, int threads, bool waitForThreads);

        /// <summary>
        /// The threaded move returns the same pair array as threaded uploads and downloads.
        /// </summary>
        SourceDestinationFileSystemsPair[] MoveFiles(string remoteDirectoryPath, string destinationRemoteDirectoryPath, int threads, bool waitForThreads);

        void MoveFiles(string remoteDirectoryPath, string destinationRemoteDirectoryPath, TransferOptions options);

        void MoveFiles(string remoteDirectoryPath, string destinationRemoteDirectoryPath, string searchPattern);

        /// <summary>
        /// Takes the same recursive, FileExistsResolveAction, SymlinksResolveAction trio as the
        /// matching UploadFiles and DownloadFiles forms.
        /// </summary>
        void MoveFiles(string remoteDirectoryPath, string destinationRemoteDirectoryPath, bool recursive, FileExistsResolveAction fileExistsResolveAction, SymlinksResolveAction symlinksResolveAction);

        void MoveFiles(string remoteDirectoryPath, string destinationRemoteDirectoryPath);

        SourceDestinationFileSystemsPair[] MoveFiles(string remoteDirectoryPath, string destinationRemoteDirectoryPath, TransferOptions options, int threads, bool waitForThreads);

        SourceDestinationFileSystemsPair[] MoveFiles(string remoteDirectoryPath, IFileInfo[] remoteFilesToTransfer, string destinationRemoteDirectoryPath, TransferOptions options, int threads, bool waitForThreads);

        SourceDestinationFileSystemsPair[] MoveFiles(string remoteDirectoryPath, string[] remoteFilesToTransfer, string destinationRemoteDirectoryPath, TransferOptions options, int threads, bool waitForThreads);

        void MoveFiles(string remoteDirectoryPath, IFileInfo[] remoteFilesToTransfer, string destinationRemoteDirectoryPath, TransferOptions options);

        void MoveFiles(string remoteDirectoryPath, string[] remoteFilesToTransfer, string destinationRemoteDirectoryPath, TransferOptions options);

        /// <summary>
        /// Returns a long, like UploadFile. The Stream and path forms mirror the first two
        /// UploadFile overloads.
        /// </summary>
        long ResumeUploadFile(Stream sourceStream, string remotePath);

        long ResumeUploadFile(string localPath, string remotePath);

        /// <summary>
        /// Returns a long, like DownloadFile. Unlike the DownloadFile overloads, it takes no offset
        /// parameters.
        /// </summary>
        long ResumeDownloadFile(string remotePath, string localPath);

        /// <summary>
        /// Adds an out long remoteSize, which callers receive alongside the long return value.
        /// </summary>
        long ResumeDownloadFile(string remotePath, string localPath, out long remoteSize);

		#endregion
    }
}

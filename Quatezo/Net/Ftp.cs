/*
 * Gives an FTP client a family of convenience overloads for downloading, uploading and moving
 * files and directories, and declares the connection, transfer, timer and encryption fields it
 * keeps. Every transfer overload ends in FileSystem.TransferFiles with this instance as the
 * source, the destination or both, so copying, conflict handling and threading are all decided
 * there. Overloads that take no destination or source file system use DiskFileSystem.Default as
 * the local side. Overloads that take no thread count pass 0 threads and waitForThreads false and
 * discard the returned pairs. Overloads that take no TransferOptions build one with
 * FileExistsResolveAction.OverwriteAll.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Security.Authentication;
using System.Security.Cryptography;
using Quatezo.IO;
using Quatezo.Net.Internal;
using System.Threading;

namespace Quatezo.Net {
    [ToolboxItem(true)]
    [ToolboxBitmap(typeof(Ftp), "Ftp.bmp")]
    [Description("Ftp allows you to transfer files and directories directly from your application using FTP/SSL.")]
    public partial class Ftp : FileSystem, IRemoteFileSystem {
        #region Constants
        /// <summary>
        /// Port 21 is the standard FTP control port. As a public const, its value is compiled into
        /// any calling assembly, so changing it only reaches callers once they are rebuilt.
        /// </summary>
        public const int DefaultPort = 21;
        /// <summary>
        /// Port 990 is the standard port for FTP with implicit TLS, where the connection is
        /// encrypted from the first byte instead of being upgraded later. Like DefaultPort, this
        /// public const is copied into callers at compile time.
        /// </summary>
        public const int DefaultImplicitSslPort = 990;
        #endregion

        #region Fields
        /// <summary>
        /// Internal const, so only code inside this assembly can use the name, and it is fixed at
        /// compile time.
        /// </summary>
        internal const String ComponentName = "Ftp";
        /// <summary>
        /// 65536 bytes, which is 64 KiB.
        /// </summary>
        const Int32 DefaultBufferSize = 65536;
        object context;
        Int32 timeout;
        Int32 transferTimeout;
        FtpClient commandClient;
        FtpClient responseReader;
        FtpListingStream listParser;
        RemoteFileSystemState state;
        TransferState transferState;
        FtpClient controlChannel;
        Boolean authenticated;
        Boolean busy;
        Boolean aborting;
        Int32 lastResponseCode;
        Boolean passive;
        Boolean compressionEnabled;
        String userName;
        String password;
        Boolean keepAliveDuringTransfer;

        FtpFeatures features;

        FileTransferType transferType;
        Int32 bufferSize;
        FtpTransferMode transferMode;
        FtpTransferMode dataTransferMode;
        FtpProxy proxy;
        String host;
        String systemType;
        Int32 port;
        Int32 dataPort;
        FtpServerType serverType;
        Int32 keepAliveInterval;
        Timer keepAliveTimer;
        Timer timeoutTimer;
        Boolean timedOut;
        Boolean transferring;
        byte[] dataBuffer;
        Timer progressTimer;
        ManualResetEvent syncEvent;
        Timer idleTimer;
        BaseSocket socket;
        SecurityMode securityMode;
        ICryptoTransform encryptor;
        ICryptoTransform decryptor;
        String currentDirectory;
        Timer reconnectTimer;
        /// <summary>
        /// Static, so one value is shared by every Ftp instance in the process rather than each
        /// connection keeping its own.
        /// </summary>
        static Int32 instanceCount;
        /// <summary>
        /// Held as Int64, so a restart position can go beyond the roughly 2 GB range of an Int32
        /// offset.
        /// </summary>
        Int64 restartOffset;
        Object[] asyncArguments;
        Object[] listArguments;
        Boolean utf8Enabled;
        String account;
        Int32 timeZoneOffset;
        String encodingName;
        Boolean ignoreServerAddress;
        Boolean secureDataChannel;
        Boolean clearCommandChannel;
        Boolean reuseDataConnection;
        Boolean sendNoOp;
        Boolean listHiddenFiles;
        #endregion

        #region Methods: Download
        /// <summary>
        /// Single-threaded download of the listed entries into a caller-chosen file system. It
        /// passes 0 threads and waitForThreads false, as every void overload here does, and ignores
        /// whatever TransferFiles returns.
        /// </summary>
        public void DownloadFiles(String remoteDirectoryPath, IFileInfo[] remoteFilesToTransfer, FileSystem destinationFileSystem, String destinationDirectoryPath, TransferOptions options) {
            FileSystem.TransferFiles(this, remoteDirectoryPath, remoteFilesToTransfer, destinationFileSystem, destinationDirectoryPath, options, 0, false);
        }

        /// <summary>
        /// Same as the IFileInfo[] overload above, except entries are named by string. The
        /// argument's static type decides which TransferFiles overload is bound.
        /// </summary>
        public void DownloadFiles(String remoteDirectoryPath, String[] remoteFilesToTransfer, FileSystem destinationFileSystem, String destinationDirectoryPath, TransferOptions options) {
            FileSystem.TransferFiles(this, remoteDirectoryPath, remoteFilesToTransfer, destinationFileSystem, destinationDirectoryPath, options, 0, false);
        }

        /// <summary>
        /// Returns the SourceDestinationFileSystemsPair array from TransferFiles unchanged, so
        /// threading behaviour and the meaning of the result come entirely from that method.
        /// </summary>
        public SourceDestinationFileSystemsPair[] DownloadFiles(String remoteDirectoryPath, IFileInfo[] remoteFilesToTransfer, FileSystem destinationFileSystem, String destinationDirectoryPath, TransferOptions options, Int32 threads, Boolean waitForThreads) {
            return FileSystem.TransferFiles(this, remoteDirectoryPath, remoteFilesToTransfer, destinationFileSystem, destinationDirectoryPath, options, threads, waitForThreads);
        }

        public SourceDestinationFileSystemsPair[] DownloadFiles(String remoteDirectoryPath, String[] remoteFilesToTransfer, FileSystem destinationFileSystem, String destinationDirectoryPath, TransferOptions options, Int32 threads, Boolean waitForThreads) {
            return FileSystem.TransferFiles(this, remoteDirectoryPath, remoteFilesToTransfer, destinationFileSystem, destinationDirectoryPath, options, threads, waitForThreads);
        }

        /// <summary>
        /// The destination is fixed to DiskFileSystem.Default, so localDirectoryPath is resolved on
        /// the local disk.
        /// </summary>
        public void DownloadFiles(String remoteDirectoryPath, IFileInfo[] remoteFilesToTransfer, String localDirectoryPath, TransferOptions options) {
            FileSystem.TransferFiles(this, remoteDirectoryPath, remoteFilesToTransfer, DiskFileSystem.Default, localDirectoryPath, options, 0, false);
        }

        public void DownloadFiles(String remoteDirectoryPath, String[] remoteFilesToTransfer, String localDirectoryPath, TransferOptions options) {
            FileSystem.TransferFiles(this, remoteDirectoryPath, remoteFilesToTransfer, DiskFileSystem.Default, localDirectoryPath, options, 0, false);
        }

        /// <summary>
        /// The (SearchCondition)null cast picks the TransferOptions constructor that takes a
        /// condition rather than the string searchPattern one. The (IFileInfo[])null cast picks the
        /// TransferFiles overload, because a bare null would fit both the IFileInfo[] and the
        /// String[] versions. With no file list, the whole remote directory is handed over and
        /// existing local files are overwritten.
        /// </summary>
        public SourceDestinationFileSystemsPair[] DownloadFiles(String remoteDirectoryPath, String localDirectoryPath, Int32 threads, Boolean waitForThreads) {
            TransferOptions options = new TransferOptions((SearchCondition)null, FileExistsResolveAction.OverwriteAll, false);
            return FileSystem.TransferFiles(this, remoteDirectoryPath, (IFileInfo[])null, DiskFileSystem.Default, localDirectoryPath, options, threads, waitForThreads);
        }

        /// <summary>
        /// Local-disk counterpart of the threaded overload that takes a destination file system,
        /// with IFileInfo entries.
        /// </summary>
        public SourceDestinationFileSystemsPair[] DownloadFiles(String remoteDirectoryPath, IFileInfo[] remoteFilesToTransfer, String localDirectoryPath, TransferOptions options, Int32 threads, Boolean waitForThreads) {
            return FileSystem.TransferFiles(this, remoteDirectoryPath, remoteFilesToTransfer, DiskFileSystem.Default, localDirectoryPath, options, threads, waitForThreads);
        }

        /// <summary>
        /// Same as above, with entries named by string.
        /// </summary>
        public SourceDestinationFileSystemsPair[] DownloadFiles(String remoteDirectoryPath, String[] remoteFilesToTransfer, String localDirectoryPath, TransferOptions options, Int32 threads, Boolean waitForThreads) {
            return FileSystem.TransferFiles(this, remoteDirectoryPath, remoteFilesToTransfer, DiskFileSystem.Default, localDirectoryPath, options, threads, waitForThreads);
        }

        /// <summary>
        /// Uses the caller's options without change. The file list is null, so selection rests only
        /// on what the options allow.
        /// </summary>
        public void DownloadFiles(String remoteDirectoryPath, String localDirectoryPath, TransferOptions options) {
            FileSystem.TransferFiles(this, remoteDirectoryPath, (IFileInfo[])null, DiskFileSystem.Default, localDirectoryPath, options, 0, false);
        }

        /// <summary>
        /// The search pattern string goes straight into the TransferOptions string constructor.
        /// Conflicts are always overwritten, because the caller has no way to choose another action
        /// here.
        /// </summary>
        public void DownloadFiles(String remoteDirectoryPath, String localDirectoryPath, String searchPattern) {
            TransferOptions options = new TransferOptions(searchPattern, FileExistsResolveAction.OverwriteAll, false);
            FileSystem.TransferFiles(this, remoteDirectoryPath, (IFileInfo[])null, DiskFileSystem.Default, localDirectoryPath, options, 0, false);
        }

        /// <summary>
        /// The recursive flag is mapped to RecurseIntoAllSubFolders when true and to None when
        /// false. Conflict and symlink handling come from the caller, unlike the DownloadDirectory
        /// overloads, which fix symlinks to Skip.
        /// </summary>
        public void DownloadFiles(String remoteDirectoryPath, String localDirectoryPath, Boolean recursive, FileExistsResolveAction fileExistsResolveAction, SymlinksResolveAction symlinksResolveAction) {
            TransferOptions options = new TransferOptions(true, recursive ? RecursionMode.RecurseIntoAllSubFolders : RecursionMode.None, true, (SearchCondition)null, fileExistsResolveAction, symlinksResolveAction, false);
            FileSystem.TransferFiles(this, remoteDirectoryPath, (IFileInfo[])null, DiskFileSystem.Default, localDirectoryPath, options, 0, false);
        }

        /// <summary>
        /// Same default options as the threaded overload without options, but runs single-threaded
        /// and returns nothing.
        /// </summary>
        public void DownloadFiles(String remoteDirectoryPath, String localDirectoryPath) {
            TransferOptions options = new TransferOptions((SearchCondition)null, FileExistsResolveAction.OverwriteAll, false);
            FileSystem.TransferFiles(this, remoteDirectoryPath, (IFileInfo[])null, DiskFileSystem.Default, localDirectoryPath, options, 0, false);
        }

        /// <summary>
        /// Threaded, with caller options and no file list, so TransferFiles picks from the whole
        /// remote directory.
        /// </summary>
        public SourceDestinationFileSystemsPair[] DownloadFiles(String remoteDirectoryPath, String localDirectoryPath, TransferOptions options, Int32 threads, Boolean waitForThreads) {
            return FileSystem.TransferFiles(this, remoteDirectoryPath, (IFileInfo[])null, DiskFileSystem.Default, localDirectoryPath, options, threads, waitForThreads);
        }

        /// <summary>
        /// Shortest directory download: local disk destination, recursion on, and the fixed options
        /// built further down the chain.
        /// </summary>
        public void DownloadDirectory(String remoteDirectoryPath, String localDirectoryPath) {
            DownloadDirectory(remoteDirectoryPath, DiskFileSystem.Default, localDirectoryPath, true);
        }

        /// <summary>
        /// Like the overload above, but the caller controls recursion.
        /// </summary>
        public void DownloadDirectory(String remoteDirectoryPath, String localDirectoryPath, Boolean recursive) {
            DownloadDirectory(remoteDirectoryPath, DiskFileSystem.Default, localDirectoryPath, recursive);
        }

        /// <summary>
        /// Passes the caller's options through to the file-system overload with
        /// DiskFileSystem.Default as the destination.
        /// </summary>
        public void DownloadDirectory(String remoteDirectoryPath, String localDirectoryPath, TransferOptions options) {
            DownloadDirectory(remoteDirectoryPath, DiskFileSystem.Default, localDirectoryPath, options);
        }

        /// <summary>
        /// Defaults recursion to true before reaching the overload that builds the options.
        /// </summary>
        public void DownloadDirectory(String remoteDirectoryPath, FileSystem destinationFileSystem, String destinationDirectoryPath) {
            DownloadDirectory(remoteDirectoryPath, destinationFileSystem, destinationDirectoryPath, true);
        }

        /// <summary>
        /// Builds the fixed directory options: OverwriteAll for conflicts and
        /// SymlinksResolveAction.Skip for links. Only recursion is left to the caller. Callers who
        /// need other conflict or link handling must use an overload that takes TransferOptions.
        /// </summary>
        public void DownloadDirectory(String remoteDirectoryPath, FileSystem destinationFileSystem, String destinationDirectoryPath, Boolean recursive) {
            TransferOptions options = new TransferOptions(true, recursive ? RecursionMode.RecurseIntoAllSubFolders : RecursionMode.None, true, (SearchCondition)null, FileExistsResolveAction.OverwriteAll, SymlinksResolveAction.Skip, false);
            DownloadDirectory(remoteDirectoryPath, destinationFileSystem, destinationDirectoryPath, options);
        }

        /// <summary>
        /// Single-threaded end of the void chain. It delegates to the threaded overload with 0 and
        /// false and discards the result.
        /// </summary>
        public void DownloadDirectory(String remoteDirectoryPath, FileSystem destinationFileSystem, String destinationDirectoryPath, TransferOptions options) {
            DownloadDirectory(remoteDirectoryPath, destinationFileSystem, destinationDirectoryPath, options, 0, false);
        }

        /// <summary>
        /// Threaded local-disk form; it forwards to the file-system overload that builds the
        /// options from the recursive flag.
        /// </summary>
        public SourceDestinationFileSystemsPair[] DownloadDirectory(String remoteDirectoryPath, String localDirectoryPath, Boolean recursive, Int32 threads, Boolean waitForThreads) {
            return DownloadDirectory(remoteDirectoryPath, DiskFileSystem.Default, localDirectoryPath, recursive, threads, waitForThreads);
        }

        /// <summary>
        /// Threaded local-disk form with the caller's options.
        /// </summary>
        public SourceDestinationFileSystemsPair[] DownloadDirectory(String remoteDirectoryPath, String localDirectoryPath, TransferOptions options, Int32 threads, Boolean waitForThreads) {
            return DownloadDirectory(remoteDirectoryPath, DiskFileSystem.Default, localDirectoryPath, options, threads, waitForThreads);
        }

        /// <summary>
        /// Same option building as the void overload with the recursive flag, but the thread count
        /// and wait flag pass through and the pairs are returned.
        /// </summary>
        public SourceDestinationFileSystemsPair[] DownloadDirectory(String remoteDirectoryPath, FileSystem destinationFileSystem, String destinationDirectoryPath, Boolean recursive, Int32 threads, Boolean waitForThreads) {
            TransferOptions options = new TransferOptions(true, recursive ? RecursionMode.RecurseIntoAllSubFolders : RecursionMode.None, true, (SearchCondition)null, FileExistsResolveAction.OverwriteAll, SymlinksResolveAction.Skip, false);
            return DownloadDirectory(remoteDirectoryPath, destinationFileSystem, destinationDirectoryPath, options, threads, waitForThreads);
        }

        /// <summary>
        /// Turns a directory transfer into a file transfer from the parent. If SplitPath gives
        /// parent "/pub" and name "data" for "/pub/data", TransferFiles lists "/pub" and selects
        /// only the entry "data". The selected folder is then handled as one item of its parent
        /// under the given options.
        /// </summary>
        public SourceDestinationFileSystemsPair[] DownloadDirectory(String remoteDirectoryPath, FileSystem destinationFileSystem, String destinationDirectoryPath, TransferOptions options, Int32 threads, Boolean waitForThreads) {
            String parentPath, directoryName;
            FileSystemPath.SplitPath(remoteDirectoryPath, out parentPath, out directoryName);
            // As in UploadDirectory, an empty name is passed as null so the whole source folder is
            // listed instead.
            String[] names = String.IsNullOrEmpty(directoryName) ? null : new String[] { directoryName };
            // Every DownloadDirectory overload ends here, so its result is the only one these
            // overloads return.
            return FileSystem.TransferFiles(this, parentPath, names, destinationFileSystem, destinationDirectoryPath, options, threads, waitForThreads);
        }
        #endregion

        #region Methods: Upload
        /// <summary>
        /// Mirror of the download overloads. The caller's file system is the source, this
        /// connection is the destination, and the call runs single-threaded.
        /// </summary>
        public void UploadFiles(FileSystem sourceFileSystem, String sourceDirectoryPath, IFileInfo[] sourceFilesToTransfer, String remoteDirectoryPath, TransferOptions options) {
            FileSystem.TransferFiles(sourceFileSystem, sourceDirectoryPath, sourceFilesToTransfer, this, remoteDirectoryPath, options, 0, false);
        }

        /// <summary>
        /// String-named counterpart of the overload above; the argument type binds the matching
        /// TransferFiles overload.
        /// </summary>
        public void UploadFiles(FileSystem sourceFileSystem, String sourceDirectoryPath, String[] sourceFilesToTransfer, String remoteDirectoryPath, TransferOptions options) {
            FileSystem.TransferFiles(sourceFileSystem, sourceDirectoryPath, sourceFilesToTransfer, this, remoteDirectoryPath, options, 0, false);
        }

        /// <summary>
        /// Threaded upload from any source file system; returns the pairs from TransferFiles as
        /// they are.
        /// </summary>
        public SourceDestinationFileSystemsPair[] UploadFiles(FileSystem sourceFileSystem, String sourceDirectoryPath, IFileInfo[] sourceFilesToTransfer, String remoteDirectoryPath, TransferOptions options, Int32 threads, Boolean waitForThreads) {
            return FileSystem.TransferFiles(sourceFileSystem, sourceDirectoryPath, sourceFilesToTransfer, this, remoteDirectoryPath, options, threads, waitForThreads);
        }

        /// <summary>
        /// Same as above, with entries named by string.
        /// </summary>
        public SourceDestinationFileSystemsPair[] UploadFiles(FileSystem sourceFileSystem, String sourceDirectoryPath, String[] sourceFilesToTransfer, String remoteDirectoryPath, TransferOptions options, Int32 threads, Boolean waitForThreads) {
            return FileSystem.TransferFiles(sourceFileSystem, sourceDirectoryPath, sourceFilesToTransfer, this, remoteDirectoryPath, options, threads, waitForThreads);
        }

        /// <summary>
        /// The source is fixed to DiskFileSystem.Default, so localDirectoryPath and the listed
        /// entries are read from the local disk.
        /// </summary>
        public void UploadFiles(String localDirectoryPath, IFileInfo[] localFilesToTransfer, String remoteDirectoryPath, TransferOptions options) {
            FileSystem.TransferFiles(DiskFileSystem.Default, localDirectoryPath, localFilesToTransfer, this, remoteDirectoryPath, options, 0, false);
        }

        /// <summary>
        /// String-named local upload, single-threaded.
        /// </summary>
        public void UploadFiles(String localDirectoryPath, String[] localFilesToTransfer, String remoteDirectoryPath, TransferOptions options) {
            FileSystem.TransferFiles(DiskFileSystem.Default, localDirectoryPath, localFilesToTransfer, this, remoteDirectoryPath, options, 0, false);
        }

        /// <summary>
        /// Threaded local upload of the given entries.
        /// </summary>
        public SourceDestinationFileSystemsPair[] UploadFiles(String localDirectoryPath, IFileInfo[] localFilesToTransfer, String remoteDirectoryPath, TransferOptions options, Int32 threads, Boolean waitForThreads) {
            return FileSystem.TransferFiles(DiskFileSystem.Default, localDirectoryPath, localFilesToTransfer, this, remoteDirectoryPath, options, threads, waitForThreads);
        }

        /// <summary>
        /// Threaded local upload of string-named entries.
        /// </summary>
        public SourceDestinationFileSystemsPair[] UploadFiles(String localDirectoryPath, String[] localFilesToTransfer, String remoteDirectoryPath, TransferOptions options, Int32 threads, Boolean waitForThreads) {
            return FileSystem.TransferFiles(DiskFileSystem.Default, localDirectoryPath, localFilesToTransfer, this, remoteDirectoryPath, options, threads, waitForThreads);
        }

        /// <summary>
        /// Uploads whatever the caller's options select from the local directory. The
        /// (IFileInfo[])null cast is needed to pick one TransferFiles overload.
        /// </summary>
        public void UploadFiles(String localDirectoryPath, String remoteDirectoryPath, TransferOptions options) {
            FileSystem.TransferFiles(DiskFileSystem.Default, localDirectoryPath, (IFileInfo[])null, this, remoteDirectoryPath, options, 0, false);
        }

        /// <summary>
        /// Threaded form of the overload above.
        /// </summary>
        public SourceDestinationFileSystemsPair[] UploadFiles(String localDirectoryPath, String remoteDirectoryPath, TransferOptions options, Int32 threads, Boolean waitForThreads) {
            return FileSystem.TransferFiles(DiskFileSystem.Default, localDirectoryPath, (IFileInfo[])null, this, remoteDirectoryPath, options, threads, waitForThreads);
        }

        /// <summary>
        /// The pattern string goes into the TransferOptions string constructor, with OverwriteAll
        /// fixed for conflicts.
        /// </summary>
        public void UploadFiles(String localDirectoryPath, String remoteDirectoryPath, String searchPattern) {
            TransferOptions options = new TransferOptions(searchPattern, FileExistsResolveAction.OverwriteAll, false);
            FileSystem.TransferFiles(DiskFileSystem.Default, localDirectoryPath, (IFileInfo[])null, this, remoteDirectoryPath, options, 0, false);
        }

        /// <summary>
        /// Recursion maps to RecurseIntoAllSubFolders or None. Conflict and symlink actions come
        /// from the caller, unlike the UploadDirectory overloads, which fix symlinks to Skip.
        /// </summary>
        public void UploadFiles(String localDirectoryPath, String remoteDirectoryPath, Boolean recursive, FileExistsResolveAction fileExistsResolveAction, SymlinksResolveAction symlinksResolveAction) {
            TransferOptions options = new TransferOptions(true, recursive ? RecursionMode.RecurseIntoAllSubFolders : RecursionMode.None, true, (SearchCondition)null, fileExistsResolveAction, symlinksResolveAction, false);
            FileSystem.TransferFiles(DiskFileSystem.Default, localDirectoryPath, (IFileInfo[])null, this, remoteDirectoryPath, options, 0, false);
        }

        /// <summary>
        /// Default options, as in the threaded overload below, but single-threaded with no result.
        /// </summary>
        public void UploadFiles(String localDirectoryPath, String remoteDirectoryPath) {
            TransferOptions options = new TransferOptions((SearchCondition)null, FileExistsResolveAction.OverwriteAll, false);
            FileSystem.TransferFiles(DiskFileSystem.Default, localDirectoryPath, (IFileInfo[])null, this, remoteDirectoryPath, options, 0, false);
        }

        /// <summary>
        /// The (SearchCondition)null cast selects the condition constructor over the string one.
        /// The whole local directory is uploaded and existing remote files are overwritten.
        /// </summary>
        public SourceDestinationFileSystemsPair[] UploadFiles(String localDirectoryPath, String remoteDirectoryPath, Int32 threads, Boolean waitForThreads) {
            TransferOptions options = new TransferOptions((SearchCondition)null, FileExistsResolveAction.OverwriteAll, false);
            return FileSystem.TransferFiles(DiskFileSystem.Default, localDirectoryPath, (IFileInfo[])null, this, remoteDirectoryPath, options, threads, waitForThreads);
        }

        /// <summary>
        /// The remote destination is whatever GetCurrentDirectory returns when this call is made,
        /// so an earlier change of remote directory decides where the files land.
        /// </summary>
        public void UploadDirectory(String localDirectoryPath) {
            UploadDirectory(DiskFileSystem.Default, localDirectoryPath, GetCurrentDirectory(), true);
        }

        /// <summary>
        /// Same as above, with recursion chosen by the caller.
        /// </summary>
        public void UploadDirectory(String localDirectoryPath, Boolean recursive) {
            UploadDirectory(DiskFileSystem.Default, localDirectoryPath, GetCurrentDirectory(), recursive);
        }

        /// <summary>
        /// Explicit remote target, recursion on.
        /// </summary>
        public void UploadDirectory(String localDirectoryPath, String remoteDirectoryPath) {
            UploadDirectory(DiskFileSystem.Default, localDirectoryPath, remoteDirectoryPath, true);
        }

        /// <summary>
        /// Explicit remote target and caller-chosen recursion, both forwarded to the file-system
        /// overload.
        /// </summary>
        public void UploadDirectory(String localDirectoryPath, String remoteDirectoryPath, Boolean recursive) {
            UploadDirectory(DiskFileSystem.Default, localDirectoryPath, remoteDirectoryPath, recursive);
        }

        /// <summary>
        /// Forwards the caller's options unchanged with the local disk as source.
        /// </summary>
        public void UploadDirectory(String localDirectoryPath, String remoteDirectoryPath, TransferOptions options) {
            UploadDirectory(DiskFileSystem.Default, localDirectoryPath, remoteDirectoryPath, options);
        }

        /// <summary>
        /// Any source file system, uploaded into the remote current directory with recursion on.
        /// </summary>
        public void UploadDirectory(FileSystem sourceFileSystem, String sourceDirectoryPath) {
            UploadDirectory(sourceFileSystem, sourceDirectoryPath, GetCurrentDirectory(), true);
        }

        /// <summary>
        /// Same as above, with recursion chosen by the caller.
        /// </summary>
        public void UploadDirectory(FileSystem sourceFileSystem, String sourceDirectoryPath, Boolean recursive) {
            UploadDirectory(sourceFileSystem, sourceDirectoryPath, GetCurrentDirectory(), recursive);
        }

        /// <summary>
        /// Defaults recursion to true before the overload that builds the options.
        /// </summary>
        public void UploadDirectory(FileSystem sourceFileSystem, String sourceDirectoryPath, String remoteDirectoryPath) {
            UploadDirectory(sourceFileSystem, sourceDirectoryPath, remoteDirectoryPath, true);
        }

        /// <summary>
        /// Builds the same fixed options as the directory downloads: OverwriteAll and
        /// SymlinksResolveAction.Skip, with only recursion taken from the caller.
        /// </summary>
        public void UploadDirectory(FileSystem sourceFileSystem, String sourceDirectoryPath, String remoteDirectoryPath, Boolean recursive) {
            TransferOptions options = new TransferOptions(true, recursive ? RecursionMode.RecurseIntoAllSubFolders : RecursionMode.None, true, (SearchCondition)null, FileExistsResolveAction.OverwriteAll, SymlinksResolveAction.Skip, false);
            UploadDirectory(sourceFileSystem, sourceDirectoryPath, remoteDirectoryPath, options);
        }

        /// <summary>
        /// Single-threaded end of the void upload chain; the pairs returned by the threaded
        /// overload are dropped.
        /// </summary>
        public void UploadDirectory(FileSystem sourceFileSystem, String sourceDirectoryPath, String remoteDirectoryPath, TransferOptions options) {
            UploadDirectory(sourceFileSystem, sourceDirectoryPath, remoteDirectoryPath, options, 0, false);
        }

        /// <summary>
        /// Threaded local upload into the remote current directory, read through
        /// GetCurrentDirectory at call time.
        /// </summary>
        public SourceDestinationFileSystemsPair[] UploadDirectory(String localDirectoryPath, Boolean recursive, Int32 threads, Boolean waitForThreads) {
            return UploadDirectory(DiskFileSystem.Default, localDirectoryPath, GetCurrentDirectory(), recursive, threads, waitForThreads);
        }

        /// <summary>
        /// Threaded local upload into an explicit remote directory.
        /// </summary>
        public SourceDestinationFileSystemsPair[] UploadDirectory(String localDirectoryPath, String remoteDirectoryPath, Boolean recursive, Int32 threads, Boolean waitForThreads) {
            return UploadDirectory(DiskFileSystem.Default, localDirectoryPath, remoteDirectoryPath, recursive, threads, waitForThreads);
        }

        /// <summary>
        /// Threaded local upload with the caller's options.
        /// </summary>
        public SourceDestinationFileSystemsPair[] UploadDirectory(String localDirectoryPath, String remoteDirectoryPath, TransferOptions options, Int32 threads, Boolean waitForThreads) {
            return UploadDirectory(DiskFileSystem.Default, localDirectoryPath, remoteDirectoryPath, options, threads, waitForThreads);
        }

        /// <summary>
        /// Threaded upload from any file system into the remote current directory.
        /// </summary>
        public SourceDestinationFileSystemsPair[] UploadDirectory(FileSystem sourceFileSystem, String sourceDirectoryPath, Boolean recursive, Int32 threads, Boolean waitForThreads) {
            return UploadDirectory(sourceFileSystem, sourceDirectoryPath, GetCurrentDirectory(), recursive, threads, waitForThreads);
        }

        /// <summary>
        /// Builds the fixed directory options, then keeps the thread count and wait flag for the
        /// final overload.
        /// </summary>
        public SourceDestinationFileSystemsPair[] UploadDirectory(FileSystem sourceFileSystem, String sourceDirectoryPath, String remoteDirectoryPath, Boolean recursive, Int32 threads, Boolean waitForThreads) {
            TransferOptions options = new TransferOptions(true, recursive ? RecursionMode.RecurseIntoAllSubFolders : RecursionMode.None, true, (SearchCondition)null, FileExistsResolveAction.OverwriteAll, SymlinksResolveAction.Skip, false);
            return UploadDirectory(sourceFileSystem, sourceDirectoryPath, remoteDirectoryPath, options, threads, waitForThreads);
        }

        /// <summary>
        /// The split is applied to the source path. The parent is therefore listed on
        /// sourceFileSystem, and the folder name becomes the single selected entry. An empty name
        /// becomes null, so the parent's full contents are offered instead.
        /// </summary>
        public SourceDestinationFileSystemsPair[] UploadDirectory(FileSystem sourceFileSystem, String sourceDirectoryPath, String remoteDirectoryPath, TransferOptions options, Int32 threads, Boolean waitForThreads) {
            String parentPath, directoryName;
            FileSystemPath.SplitPath(sourceDirectoryPath, out parentPath, out directoryName);
            String[] names = String.IsNullOrEmpty(directoryName) ? null : new String[] { directoryName };
            return FileSystem.TransferFiles(sourceFileSystem, parentPath, names, this, remoteDirectoryPath, options, threads, waitForThreads);
        }
        #endregion

        #region Methods: Move
        /// <summary>
        /// Moves within the same server, because this instance is both source and destination.
        /// MoveFiles is set after construction, since none of the constructors used here takes that
        /// flag.
        /// </summary>
        public SourceDestinationFileSystemsPair[] MoveFiles(String remoteDirectoryPath, String destinationRemoteDirectoryPath, Int32 threads, Boolean waitForThreads) {
            TransferOptions options = new TransferOptions((SearchCondition)null, FileExistsResolveAction.OverwriteAll, false);
            options.MoveFiles = true;
            return FileSystem.TransferFiles(this, remoteDirectoryPath, (IFileInfo[])null, this, destinationRemoteDirectoryPath, options, threads, waitForThreads);
        }

        /// <summary>
        /// Sets MoveFiles on the options it was given before transferring, so whatever value the
        /// caller had for that flag is replaced with true.
        /// </summary>
        public void MoveFiles(String remoteDirectoryPath, String destinationRemoteDirectoryPath, TransferOptions options) {
            options.MoveFiles = true;
            FileSystem.TransferFiles(this, remoteDirectoryPath, (IFileInfo[])null, this, destinationRemoteDirectoryPath, options, 0, false);
        }

        /// <summary>
        /// Single-threaded move of the entries that match the pattern, with OverwriteAll for
        /// conflicts in the destination directory.
        /// </summary>
        public void MoveFiles(String remoteDirectoryPath, String destinationRemoteDirectoryPath, String searchPattern) {
            TransferOptions options = new TransferOptions(searchPattern, FileExistsResolveAction.OverwriteAll, false);
            options.MoveFiles = true;
            FileSystem.TransferFiles(this, remoteDirectoryPath, (IFileInfo[])null, this, destinationRemoteDirectoryPath, options, 0, false);
        }
        #endregion
    }
}

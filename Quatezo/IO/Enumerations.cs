namespace Quatezo.IO;

using System;
using Quatezo;

/// <summary>Specifies the kind of operation a file is processed in.</summary>
public enum BeginLoopType
{
    /// <summary>Storing files.</summary>
    Store = 0,

    /// <summary>Copying files.</summary>
    Copy = 1,

    /// <summary>Deleting files.</summary>
    Delete = 2,

    /// <summary>Synchronizing files.</summary>
    Synchronize = 3,

    /// <summary>Calculating sizes.</summary>
    CalculateSize = 4,

    /// <summary>Any other operation.</summary>
    Other = 5,
}

/// <summary>Result of the comparing two files.</summary>
public enum FileComparisonResult
{
    /// <summary>The default is to skip an existing file.</summary>
    Default = 0,

    /// <summary>Indicates the file data are equal.</summary>
    Equal,

    /// <summary>Indicates the file data are not equal.</summary>
    NotEqual,

    /// <summary>Indicates the file transfer can be resumed.</summary>
    Resumable,
}

/// <summary>Action to take when the file to upload already exist on server.</summary>
public enum FileExistsResolveAction
{
    /// <summary>Queries the user what to do using the TransferConfirm event.</summary>
    Confirm,

    /// <summary>Skip existing files.</summary>
    SkipAll,

    /// <summary>Overwrite existing files.</summary>
    OverwriteAll,

    /// <summary>Overwrite conflicting files when existing file is older.</summary>
    OverwriteOlderFiles,

    /// <summary>Overwrite conflicting files when their sizes differ.</summary>
    OverwriteFilesWithDifferentSizes,

    /// <summary>User defined transfer skip action: compares source and destination file using a custom method.</summary>
    CustomCompare,

    /// <summary>Resume the transfer of existing files.</summary>
    ResumeFileTransfer,
}

/// <summary>Determines what file property should be compared.</summary>
public enum FileInfoComparisonMethod
{
    /// <summary>File name comparison from the collection's sorting method.</summary>
    Name,

    /// <summary>File size comparison from the collection's sorting method.</summary>
    Size,

    /// <summary>File creation date comparison from the collection's sorting method.</summary>
    CreationDate,

    /// <summary>File last write time comparison from the collection's sorting method.</summary>
    LastWriteTime,

    /// <summary>File last access time comparison from the collection's sorting method.</summary>
    LastAccessTime,

    /// <summary>File attributes comparison from the collection's sorting method.</summary>
    Attributes,
}

/// <summary>Provides more detailed status information about <see cref="FileException" />.</summary>
public enum FileOperationExceptionStatus
{
    /// <summary>Error occurred something we don't know.</summary>
    UnknownError = 0,

    /// <summary>Transfer was cancelled either by the user or by the program.</summary>
    OperationCancelled = 1,

    /// <summary>Both source and destination file systems do not provide client to client data transfer.</summary>
    BothSourceAndDestinationDoNotSupportDataTransfer = 2,

    /// <summary>Invalid file system operation.</summary>
    InvalidOperation = 3,

    /// <summary>Asynchronous call error.</summary>
    AsyncCallError = 4,

    /// <summary>File already exists on file system.</summary>
    FileAlreadyExists = 5,

    /// <summary>Directory already exists on file system.</summary>
    DirectoryAlreadyExists = 6,

    /// <summary>Cannot acquire the target of the link.</summary>
    CannotResolveSymlink = 7,

    /// <summary>Cannot create directory.</summary>
    CannotCreateDirectory = 8,

    /// <summary>Cannot delete file.</summary>
    CannotDeleteFile = 9,

    /// <summary>Cannot delete directory.</summary>
    CannotDeleteDirectory = 10,

    /// <summary>Operation was unsuccessful.</summary>
    OperationFailed = 11,

    /// <summary>A link has been detected, transfer links is disabled in the parameters.</summary>
    LinkDetected = 12,

    /// <summary>A recursive link has been detected.</summary>
    RecursiveLinkDetected = 13,

    /// <summary>Transfer was unsuccessful.</summary>
    TransferFailed = 14,

    /// <summary>File or directory not found.</summary>
    FileOrDirectoryNotFound = 15,

    /// <summary>Same as <see cref="OperationCancelled"/>.</summary>
    Canceled = OperationCancelled,

    /// <summary>An aborted transfer did not end in time.</summary>
    AbortTimeout = 16,
}

/// <summary>FileSystemFlags enumeration describes the accessibility and features of the implemented FileSystem object.</summary>
[Flags]
public enum FileSystemFeatures
{
    /// <summary>Indicates that file system is compatible with disk file system.</summary>
    DiskFileSystemCompatible = 0x0001,

    /// <summary>Indicates that file system has direct access to disk file system.</summary>
    DirectFileCopyFromDiskFileSystem = 0x0002,

    /// <summary>Indicates that connection should be restored after cancel.</summary>
    ReconnectAfterCancel = 0x0004,

    /// <summary>Indicates that directory listing is implemented.</summary>
    ListDirectory = 0x0008,

    /// <summary>Indicates that the file system supports file copy from another file system.</summary>
    CopyFileFromAnotherFileSystem = 0x0010,

    /// <summary>Indicates that the file system supports file copy to another file system.</summary>
    CopyFileToAnotherFileSystem = 0x0020,

    /// <summary>Indicates that the file system supports symlink resolving.</summary>
    ResolveSymlink = 0x0040,

    /// <summary>Indicates that the file system supports resume copy from.</summary>
    ResumeCopyFrom = 0x0080,

    /// <summary>Indicates that the file system supports resume copy to.</summary>
    ResumeCopyTo = 0x0100,

    /// <summary>Indicates that the file system supports storing file attributes during transfer.</summary>
    StoreFileAttributes = 0x0200,

    /// <summary>Indicates that the file system supports multiple operation on a single instance.</summary>
    MultipleOperationOnSingleInstance = 0x0400,
}

/// <summary>Specifies the file transfer mode.</summary>
public enum FileTransferType
{
    /// <summary>Sends binary file (default).</summary>
    Binary,

    /// <summary>Text file mode.</summary>
    /// <remarks>Should be set to this value uploading ANSI charset encoded text.</remarks>
    Ascii,

    /// <summary>Same as <see cref="Ascii"/>.</summary>
    ASCII = Ascii,
}

/// <summary>Specifies whether data streams can be acquired for a transfer.</summary>
public enum CanGetStreamResult
{
    /// <summary>Needs to call GetSourceStream and GetTargetStream to check if stream acquiring is available.</summary>
    Yes,

    /// <summary>GetSourceStream and GetTargetStream should not be called.</summary>
    No,

    /// <summary>
    /// GetTargetStream should not be called if GetSourceStream has returned null indicating that neither source nor target file system allow data transfer.
    /// It only means that the destination file system is checked first, the calling GetSourceStream method is recommended.
    /// </summary>
    TargetFirst,
}

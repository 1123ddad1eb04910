/*
 * Holds the assembly's error and exception message texts as string constants. Several are
 * composite format strings whose numbered placeholders, such as {0}, are replaced by the arguments
 * passed to string.Format.
 */
using System;

/// <summary>
/// Being const fields, these values are copied into each place that uses them when that code is
/// compiled.
/// </summary>
internal static class ErrorMessages {
    /// <summary>
    /// The {0} placeholder takes one argument. For example, formatting with "a.txt" gives
    /// "SftpFileInfoCollection already contains file 'a.txt'."
    /// </summary>
    public const string CollectionAlreadyContainsFile = "SftpFileInfoCollection already contains file '{0}'.";
    public const string CollectionDoesNotContainFile = "SftpFileInfoCollection does not contain file '{0}'.";
    /// <summary>
    /// This has no placeholder, so it reads the same whether or not it is passed through
    /// string.Format.
    /// </summary>
    public const string CollectionDoesNotContainItem = "SftpFileInfoCollection does not contain the item.";
    public const string UnableToDeleteEmptyDirectory = "Unable to delete empty directory '{0}'.";
    public const string UnableToDeleteFile = "Unable to delete file '{0}'.";
    public const string TimeoutExceeded = "Timeout exceeded.";
    public const string OperationCancelled = "The operation was cancelled.";
    public const string UnableToCreateDirectory = "Unable to create directory '{0}'.";
    public const string UnableToTransferFile = "Unable to transfer file '{0}'.";
    public const string FileAlreadyExists = "File '{0}' already exists.";
    public const string DirectoryAlreadyExists = "Directory '{0}' already exists.";
    public const string SymlinkFound = "Symlink '{0}' found.";
    public const string RecursiveSymlinkFound = "Recursive symlink '{0}' found. The directory is being added twice.";
    public const string RecursiveLinkOrDuplicateItem = "Recursive link or duplicate item '{0}' detected. This might either be caused by recursive links or incorrect settings in the TransferOptions object. Please make sure there is no duplicate item in the list of files to transfer and the BuildDirectoryTreeBeforeTransfer parameter does cause any confliction.";
    public const string CannotResolveSymlink = "Cannot resolve symlink '{0}'.";
    public const string CustomComparerNull = "CustomCompare mode selected but the custom Comparer is null reference.";
    public const string SyncComparerNull = "Comparer in SyncOptions is null reference.";
    public const string IllegalCharactersInPath = "Illegal characters in path.";
    public const string PathEmpty = "Path cannot be empty.";
    public const string PathNull = "Path cannot be null.";
    public const string IllegalCharactersInMask = "Illegal characters in mask.";
    public const string AndConditionRequiresTwo = "An AndSearchCondition requires at least two conditions.";
    public const string FileMasksEmpty = "The fileMasks is an empty string, or contains only whitespace.";
    public const string FileMasksContainsPath = "The fileMasks contains a path.";
    public const string OperationNotSupported = "The '{0}' operation is not supported.";
    /// <summary>
    /// {0} is the property name and {1} is the file, in that argument order. Passing them the other
    /// way round swaps their places in the sentence.
    /// </summary>
    public const string PropertyNotAvailable = "This '{0}' property is not available for file '{1}' because it does not exist or inaccessible.";
    public const string AsyncCallException = "Asynchronous call exception.";
    /// <summary>
    /// {0} is a suffix appended to "End". For example, formatting with "Upload" gives "EndUpload
    /// can only be called once…".
    /// </summary>
    public const string EndCalledTwice = "End{0} can only be called once for each asynchronous operation.";
    public const string AsyncMethodNotFound = "Unable to asynchronously call non-existant method {0}.";
    /// <summary>
    /// Both {0} occurrences take the same first argument, so one value names both methods. For
    /// example, "Download" yields EndDownload and BeginDownload.
    /// </summary>
    public const string InvalidAsyncResult = "The IAsyncResult object supplied to End{0} was not returned from the corresponding Begin{0} method on this class.";
    /// <summary>
    /// The escaped single quotes are identical to plain ones, so this formats like the others.
    /// Unlike most of them, it has no closing period.
    /// </summary>
    public const string FileOrDirectoryNotFound = "File or directory \'{0}\' not found";
    public const string RequestedOperationNotSupported = "The requested operation is not supported.";
}

/*
 * Holds the constant message texts for exceptions raised in this assembly. Some texts carry {0} or
 * {1} placeholders to be filled with string.Format, including several whose names lack the
 * Template suffix. The others are complete sentences used as they stand.
 */
namespace Quatezo.IO;

using System;

/// <summary>Contains default values, constants and error messages used in this assembly.</summary>
internal static class AssemblyResources
{
    #region Exception message texts.
    public const string ExceptionMessageFileDoesNotExistTemplate = "File or directory '{0}' not found";
    public const string ExceptionMessageFileListCollectionContainsFileTemplate = "SftpFileInfoCollection already contains file '{0}'.";
    public const string ExceptionMessageFileListCollectionDoesntContainFileTemplate = "SftpFileInfoCollection does not contain file '{0}'.";
    /// <summary>
    /// Unlike the templates above it, this text has no placeholder, so it is passed without
    /// formatting.
    /// </summary>
    public const string ExceptionMessageFileListCollectionDoesNotContainTheItem = "SftpFileInfoCollection does not contain the item.";
    public const string ExceptionMessageUnableToDeleteDirectoryTemplate = "Unable to delete empty directory '{0}'.";
    public const string ExceptionMessageUnableToDeleteFileTemplate = "Unable to delete file '{0}'.";
    public const string ExceptionMessageTimeoutExceeded = "Timeout exceeded.";
    public const string ExceptionMessageCancelled = "The operation was cancelled.";
    public const string ExceptionMessageUnableToCreateDirectoryTemplate = "Unable to create directory '{0}'.";
    public const string ExceptionMessageUnableToTransferFileTemplate = "Unable to transfer file '{0}'.";
    public const string ExceptionMessageFileExistsTemplate = "File '{0}' already exists.";
    public const string ExceptionMessageDirectoryExistsTemplate = "Directory '{0}' already exists.";
    public const string ExceptionMessageSymlinkFoundTemplate = "Symlink '{0}' found.";
    public const string ExceptionMessageRecursiveSymlinkFoundTemplate = "Recursive symlink '{0}' found. The directory is being added twice.";
    /// <summary>
    /// Despite its length, this text takes a single {0} argument, the item's path or name.
    /// </summary>
    public const string ExceptionMessageRecursiveLinkDetectedTemplate = "Recursive link or duplicate item '{0}' detected. This might either be caused by recursive links or incorrect settings in the TransferOptions object. Please make sure there is no duplicate item in the list of files to transfer and the BuildDirectoryTreeBeforeTransfer parameter does cause any confliction.";
    public const string ExceptionMessageSymlinkCannotBeResolvedTemplate = "Cannot resolve symlink '{0}'.";
    public const string ExceptionMessageComparerIsNull = "CustomCompare mode selected but the custom Comparer is null reference.";
    public const string ExceptionMessageComparerIsNullSync = "Comparer in SyncOptions is null reference.";
    public const string ExceptionMessageFileInfoMaskHasIllegalCharacter = "Illegal characters in mask.";
    public const string ExceptionMessagePathHasIllegalCharacter = "Illegal characters in path.";
    /// <summary>
    /// The same wording appears as literal strings in TransferConfirmEventArgs.NewName, so editing
    /// these two constants does not change the messages thrown there.
    /// </summary>
    public const string ExceptionMessagePathEmpty = "Path cannot be empty.";
    public const string ExceptionMessagePathNull = "Path cannot be null.";
    public const string ExceptionMessageMatchedToAllConditionRequiresTwoConditions = "An AndSearchCondition requires at least two conditions.";
    public const string ExceptionMessageFileMaskEmpty = "The fileMasks is an empty string, or contains only whitespace.";
    public const string ExceptionMessagePathInFileMask = "The fileMasks contains a path.";
    /// <summary>
    /// This is the template form of the fixed text at ExceptionMessageOperationNotSupported; {0}
    /// receives the operation name.
    /// </summary>
    public const string ExceptionMessageOperationNotSupportedTemplate = "The '{0}' operation is not supported.";
    /// <summary>
    /// Argument order matters: {0} is the property name and {1} the file, so formatting with
    /// "Length" and "a.txt" yields "This 'Length' property is not available for file 'a.txt' ...".
    /// </summary>
    public const string ExceptionMessageThisIsUnavailableForTemplate = "This '{0}' property is not available for file '{1}' because it does not exist or inaccessible.";

    public const string ExceptionMessageAsyncCallFailed = "Asynchronous call exception.";
    /// <summary>
    /// {0} is the bare operation name, with End prepended by the text itself; formatting with
    /// "Synchronize" gives "EndSynchronize can only be called once ...".
    /// </summary>
    public const string ExceptionMessageIncompleteAsyncOperation = "End{0} can only be called once for each asynchronous operation.";
    /// <summary>
    /// This text has a {0} placeholder even though its name has no Template suffix.
    /// </summary>
    public const string ExceptionMessageMethodNotFound = "Unable to asynchronously call non-existant method {0}.";
    /// <summary>
    /// The same {0} appears twice, so one argument fills both; "ListDirectory" produces
    /// EndListDirectory and BeginListDirectory in one message.
    /// </summary>
    public const string ExceptionMessageUnknownAsyncResultObject = "The IAsyncResult object supplied to End{0} was not returned from the corresponding Begin{0} method on this class.";
    public const string ExceptionMessageOperationNotSupported = "The requested operation is not supported.";
    #endregion  // Exception message texts.
}

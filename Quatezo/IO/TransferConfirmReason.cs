namespace Quatezo.IO
{
    /// <summary>
    /// Defines exceptions that could confirmed.
    /// </summary>
    public enum TransferConfirmReason
    {
        /// <summary>
        /// Can't create the specified directory.
        /// </summary>
        CannotCreateDirectory,
        
        /// <summary>
        /// Can't delete the specified file.
        /// </summary>
        CannotDeleteFile,
        
        /// <summary>
        /// Can't delete non-empty directory.
        /// </summary>
        CannotDeleteEmptyDirectory,

        /// <summary>
        /// Can't transfer file.
        /// </summary>
        FileTransferFailed,
        
        /// <summary>
        /// File already exists.
        /// </summary>
        FileAlreadyExists,

        /// <summary>
        /// Symlink was detected.
        /// </summary>
        SymlinkDetected,

        /// <summary>
        /// Recursive symlink was detected.
        /// </summary>
        RecursiveSymlinkDetected,

        /// <summary>
        /// Can't resolve symlink (failed o obtaing file information).
        /// </summary>
        CannotResolveSymlink
    }
}

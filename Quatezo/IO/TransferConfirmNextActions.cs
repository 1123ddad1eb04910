using System;

namespace Quatezo.IO
{
    /// <summary>
    /// Defines possible operations during resolving of transfer exceptions.
    /// </summary>
    [Flags]
    public enum TransferConfirmNextActions
    {
        /// <summary>
        /// Follow detected symlink
        /// </summary>
        FollowLink = 1,
        
        /// <summary>
        /// Overwrite existing file without settings of Always flag.
        /// </summary>
        Overwrite = 2,

        /// <summary>
        /// Overwrite files with different sizes.
        /// </summary>
        CheckAndOverwriteFilesWithDifferentSizes = 4,

        /// <summary>
        /// Overwrite files with older dates.
        /// </summary>
        CheckAndOverwriteOlderFiles = 8,

        /// <summary>
        /// Rename existing file.
        /// </summary>
        Rename = 16,

        /// <summary>
        /// Retry failed action.
        /// </summary>
        Retry = 32,

        /// <summary>
        /// Skip failed action.
        /// </summary>
        Skip = 64,

        /// <summary>
        /// Cancel whole directory transfer.
        /// </summary>
        Cancel = 128,

        /// <summary>
        /// Resume failed file transfer.
        /// </summary>
        ResumeFileTransfer = 256
    }
}

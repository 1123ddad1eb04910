namespace Quatezo.IO
{
    /// <summary>
    /// Defines possible types of change that are detected while comparing of directories.
    /// </summary>
    public enum SyncChangeType
    {
        /// <summary>
        /// Source item has been created in source directory and must be created in destination directory.
        /// </summary>
        Create,

        /// <summary>
        /// Source item has been modified in source directory and must be updated in destination directory.
        /// </summary>
        Update,

        /// <summary>
        /// Source item has been deleted from source directory and must be deleted from destination directory.
        /// </summary>
        Delete,

        /// <summary>
        /// Source item has been renamed in source directory and must be renamed in destination directory.
        /// </summary>
        Rename
    }
}

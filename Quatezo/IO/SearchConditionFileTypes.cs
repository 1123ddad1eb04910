using System;

namespace Quatezo.IO
{
    /// <summary>
    /// Defines different file types.
    /// </summary>
    [Flags]
    public enum SearchConditionFileTypes
    {
        /// <summary>
        /// File type is undefined.
        /// </summary>
        None = 0,

        /// <summary>
        /// <see cref="IFileInfo"/>.
        /// </summary>
        File = 1,

        /// <summary>
        /// <see cref="IDirectoryInfo"/>
        /// </summary>
        Directory = 2,

        /// <summary>
        /// <see cref="IFileSystemInfo"/>
        /// </summary>
        FileOrDirectory = File + Directory,

        /// <summary>
        /// Symlink.
        /// </summary>
        Symlink = 4,

        /// <summary>
        /// Any file type.
        /// </summary>
        Any = 255
    }
}

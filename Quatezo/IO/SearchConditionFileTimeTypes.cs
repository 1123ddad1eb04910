using System;

namespace Quatezo.IO
{
    /// <summary>
    /// Defines different file time types.
    /// </summary>
    [Flags]
    public enum SearchConditionFileTimeTypes
    {
        /// <summary>
        /// FileCreationTime.
        /// </summary>
        Creation = 1,

        /// <summary>
        /// LastAccessTime.
        /// </summary>
        LastAccess = 2,

        /// <summary>
        /// LastWriteTime.
        /// </summary>
        LastWrite = 4,

        /// <summary>
        /// Any file time type.
        /// </summary>
        All = Creation + LastAccess + LastWrite
    }
}

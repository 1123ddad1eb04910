namespace Quatezo.IO
{
    /// <summary>
    /// Defines modes for scanning of remote subdirectories.
    /// </summary>
    public enum RecursionMode
    {
        /// <summary>
        /// Specifies mode that prevents scanning of subdirectories.
        /// </summary>
        None = 0,

        /// <summary>
        /// Specifies mode that scans all subdirectories regardless of search condition.
        /// </summary>
        ScanAllSubDirectories = 1,

        /// <summary>
        /// Specifies mode that scans subdirectories that match to search condition.
        /// </summary>
        ScanSubDirectoriesMatchingSearchCondition = 2
    }
}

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
        /// The name the FTP client uses for <see cref="ScanAllSubDirectories"/>.
        /// </summary>
        RecurseIntoAllSubFolders = 1,

        /// <summary>
        /// Same as <see cref="ScanAllSubDirectories"/>.
        /// </summary>
        All = 1,

        /// <summary>
        /// Specifies mode that scans subdirectories that match to search condition.
        /// </summary>
        ScanSubDirectoriesMatchingSearchCondition = 2,

        /// <summary>
        /// The mode of the boolean DeleteDirectory forms: processes the listed files and enters the
        /// listed subdirectories, without listing subdirectories the search condition leaves out.
        /// </summary>
        ProcessFilesInCurrentDirectory = 2
    }
}

namespace Quatezo.IO
{
    /// <summary>
    /// Defines states in which different file operations are.
    /// </summary>
    public enum TransferState
    {
        /// <summary>
        /// None
        /// </summary>
        None = 0,

        BuildingDirectoryStructure = 1,

        DirectoryStructureBuilt = 2,

        /// <summary>
        /// StartUploadFile and StartStoringFile share the value 3. A switch over TransferState
        /// cannot case both, and ToString on the value yields only one of the two names.
        /// </summary>
        StartUploadFile = 3,
        
        StartStoringFile = 3,

        /// <summary>
        /// Uploading and Storing are both 4. Handlers that compare against either name match the
        /// same state.
        /// </summary>
        Uploading = 4,

        Storing = 4,

        /// <summary>
        /// FileUploaded and FileStored are both 5.
        /// </summary>
        FileUploaded = 5,

        FileStored = 5,

        /// <summary>
        /// StartDownloadFile, StartCopyingFile and StartExtractingFile are all 6. Reordering or
        /// renumbering one of them splits the aliases apart.
        /// </summary>
        StartDownloadFile = 6,

        StartCopyingFile = 6,

        StartExtractingFile = 6,

        /// <summary>
        /// Downloading, Extracting and Copying are all 7.
        /// </summary>
        Downloading = 7,

        Extracting = 7,

        Copying = 7,

        /// <summary>
        /// FileDownloaded, FileExtracted and FileCopied are all 8.
        /// </summary>
        FileDownloaded = 8,

        FileExtracted = 8,

        FileCopied = 8,

        DeletingFile = 9,

        DeletingDirectory = 10,

        /// <summary>
        /// No member has the value 11, so a numeric loop or table over these values must not assume
        /// the range is contiguous.
        /// </summary>
        Comparing = 12,
        
        StartComparingFile = 13,

        FileCompared = 14,
        
        StartMovingItem = 15,

        ItemMoved = 16,

        CreatingDirectory = 17,

        // The names the FTP client uses for the states above.
        Loading = 3,

        Writing = 4,

        LoadComplete = 5,

        StartReading = 6,

        Option = 6,

        Reading = 7,

        ReadComplete = 8,

        FileTransferred = 8,

        WriteComplete = 12,

        /// <summary>A data transfer was aborted.</summary>
        Aborted = 18
    }
}

namespace Quatezo.IO
{
    /// <summary>
    /// Compares two files, the destination first and the source second, for Synchronize and for
    /// <see cref="FileExistsResolveAction.CustomCompare"/> transfers.
    /// </summary>
    public abstract class FileComparer
    {
        /// <summary>
        /// Returns Equal when destinationFile needs no update from sourceFile, Resumable when the
        /// copy can go on from the end of destinationFile, NotEqual otherwise.
        /// </summary>
        public abstract FileComparisonResult Compare(IFileInfo destinationFile, IFileInfo sourceFile);
    }
}

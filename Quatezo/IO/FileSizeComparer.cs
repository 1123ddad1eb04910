namespace Quatezo.IO
{
    /// <summary>
    /// Files of the same length are equal. With the resumability check, a destination shorter
    /// than the source is Resumable.
    /// </summary>
    public class FileSizeComparer : FileComparer
    {
        private readonly bool _checkResumability;

        public FileSizeComparer() : this(false)
        {
        }

        public FileSizeComparer(bool checkResumability)
        {
            this._checkResumability = checkResumability;
        }

        public override FileComparisonResult Compare(IFileInfo destinationFile, IFileInfo sourceFile)
        {
            if (destinationFile.Length == sourceFile.Length)
            {
                return FileComparisonResult.Equal;
            }
            return (this._checkResumability && destinationFile.Length < sourceFile.Length) ? FileComparisonResult.Resumable : FileComparisonResult.NotEqual;
        }
    }
}

namespace Quatezo.IO
{
    /// <summary>
    /// Files with the same last write time are equal.
    /// </summary>
    public class FileLastWriteTimeComparer : FileComparer
    {
        public override FileComparisonResult Compare(IFileInfo destinationFile, IFileInfo sourceFile) =>
            destinationFile.LastWriteTime == sourceFile.LastWriteTime ? FileComparisonResult.Equal : FileComparisonResult.NotEqual;
    }
}

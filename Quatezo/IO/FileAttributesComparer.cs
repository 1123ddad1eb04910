namespace Quatezo.IO
{
    /// <summary>
    /// Files with the same attributes are equal.
    /// </summary>
    public class FileAttributesComparer : FileComparer
    {
        public override FileComparisonResult Compare(IFileInfo destinationFile, IFileInfo sourceFile) =>
            destinationFile.Attributes == sourceFile.Attributes ? FileComparisonResult.Equal : FileComparisonResult.NotEqual;
    }
}

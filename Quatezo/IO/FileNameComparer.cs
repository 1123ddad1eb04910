namespace Quatezo.IO
{
    using System;

    /// <summary>
    /// Files with the same name are equal, so only missing and extra files are synchronized.
    /// </summary>
    public class FileNameComparer : FileComparer
    {
        private readonly bool _ignoreCase;

        public FileNameComparer() : this(true)
        {
        }

        public FileNameComparer(bool ignoreCase)
        {
            this._ignoreCase = ignoreCase;
        }

        public override FileComparisonResult Compare(IFileInfo destinationFile, IFileInfo sourceFile) =>
            string.Equals(destinationFile.Name, sourceFile.Name, this._ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal) ? FileComparisonResult.Equal : FileComparisonResult.NotEqual;
    }
}

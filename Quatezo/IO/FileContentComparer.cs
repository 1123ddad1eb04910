namespace Quatezo.IO
{
    using System.IO;

    /// <summary>
    /// Files with the same bytes are equal. With the resumability check, a destination that holds
    /// the beginning of the source is Resumable.
    /// </summary>
    public class FileContentComparer : FileComparer
    {
        private const int BufferSize = 0x10000;
        private readonly bool _checkResumability;

        public FileContentComparer() : this(false)
        {
        }

        public FileContentComparer(bool checkResumability)
        {
            this._checkResumability = checkResumability;
        }

        public override FileComparisonResult Compare(IFileInfo destinationFile, IFileInfo sourceFile)
        {
            bool resumable = this._checkResumability && destinationFile.Length < sourceFile.Length;
            if (destinationFile.Length != sourceFile.Length && !resumable)
            {
                return FileComparisonResult.NotEqual;
            }
            using (Stream destination = OpenRead(destinationFile, sourceFile))
            using (Stream source = OpenRead(sourceFile, destinationFile))
            {
                byte[] destinationBuffer = new byte[BufferSize];
                byte[] sourceBuffer = new byte[BufferSize];
                int count;
                // Only the destination's bytes are compared, so a destination that is a prefix
                // of the source ends the loop as Resumable.
                while ((count = ReadBlock(destination, destinationBuffer)) > 0)
                {
                    if (ReadBlock(source, sourceBuffer) < count)
                    {
                        return FileComparisonResult.NotEqual;
                    }
                    for (int i = 0; i < count; i++)
                    {
                        if (destinationBuffer[i] != sourceBuffer[i])
                        {
                            return FileComparisonResult.NotEqual;
                        }
                    }
                }
            }
            return resumable ? FileComparisonResult.Resumable : FileComparisonResult.Equal;
        }

        /// <summary>
        /// Opens the file on its own file system, or reads it whole into memory where that file
        /// system gives no read stream (the Comparing progress state).
        /// </summary>
        private static Stream OpenRead(IFileInfo file, IFileInfo otherFile)
        {
            FileSystem fileSystem = file.FileSystem;
            if (fileSystem.CanGetReadStream == CanGetStreamResult.Yes)
            {
                return fileSystem.GetReadStream(file.FullName, 0);
            }
            MemoryStream stream = new MemoryStream();
            fileSystem.TransferDataFromFileToStream(file, otherFile.FileSystem, otherFile, stream, true, 0);
            stream.Position = 0;
            return stream;
        }

        private static int ReadBlock(Stream stream, byte[] buffer)
        {
            int total = 0;
            int read;
            while (total < buffer.Length && (read = stream.Read(buffer, total, buffer.Length - total)) > 0)
            {
                total += read;
            }
            return total;
        }
    }
}

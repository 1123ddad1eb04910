/*
 * Holds a source and a destination file system together; only this assembly can create one.
 */
namespace Quatezo.IO
{
    public class SourceDestinationFileSystemsPair
    {
        public IFileSystem Source;
        public IFileSystem Destination;

        internal SourceDestinationFileSystemsPair(IFileSystem source, IFileSystem destination)
        {
            this.Source = source;
            this.Destination = destination;
        }
    }
}

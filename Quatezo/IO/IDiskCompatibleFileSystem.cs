namespace Quatezo.IO;

using System.IO;

/// <summary>Provides additional properities required for disk compatible file systems.</summary>
public interface IDiskCompatibleFileSystem
{
    /// <summary>Changes the file system attributes for a specified file or directory.</summary>
    /// <param name="info">A file or directory.</param>
    /// <param name="attributes">The file attributes.</param>
    void SetFileAttributes( IFileInfo info, FileAttributes attributes );

    /// <summary>Changes the file system attributes for a specified file or directory.</summary>
    /// <param name="file">The path to the file.</param>
    /// <param name="attributes">The file attributes.</param>
    void SetFileAttributes( string file, FileAttributes attributes );
}

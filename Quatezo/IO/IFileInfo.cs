namespace Quatezo.IO;

using System;
using System.IO;

/// <summary>Provides all standard file informational properties and methods.</summary>
public interface IFileInfo
{
    /// <summary>Gets the file name without the path.</summary>
    string Name { get; }

    /// <summary>Gets the file name without the path.</summary>
    /// <remarks>Unix file systems may provide longer file names than usual.</remarks>
    string LongName { get; }

    /// <summary>Gets full a file system path pointed by the object if it is a link.</summary>
    string SymlinkPath { get; }

    /// <summary>Gets the file name with complete path.</summary>
    /// <remarks>The value also depends on the working directory and could be modified by SetCurrentDirectory.</remarks>
    string FullName { get; }

    /// <summary>Changes the file name with complete path.</summary>
    /// <remarks>The file is not being renamed, this method simply sets the property.</remarks>
    void UpdateFullName( string newFullName );

    /// <summary>Gets the creation time of the current <see cref="IFileInfo" /> object.</summary>
    DateTime CreationTime { get; }

    /// <summary>Gets the last access time of the current <see cref="IFileInfo" /> object.</summary>
    DateTime LastAccessTime { get; }

    /// <summary>Gets the last write time of the current <see cref="IFileInfo" /> object.</summary>
    DateTime LastWriteTime { get; }

    /// <summary>Gets the attributes for the current file or directory.</summary>
    FileAttributes Attributes { get; }

    /// <summary>Gets the size, in bytes, of the current file.</summary>
    long Length { get; }

    /// <summary>Gets a value indicating whether the file system metadata entry references a file.</summary>
    bool IsFile { get; }

    /// <summary>Gets a value indicating whether the file system metadata entry references a directory.</summary>
    bool IsDirectory { get; }

    /// <summary>Gets a value indicating whether the file system metadata entry references a symlink.</summary>
    bool IsSymlink { get; }

    /// <summary>Gets a value indicating whether the file system metadata entry references an archive item.</summary>
    /// <remarks>Format depends on the implementing class as archive item formats.</remarks>
    bool IsArchiveItem { get; }

    /// <summary>
    /// Gets an instance of the hosting FileSystem class. This reference may only be modified
    /// from the derived implementations.
    /// </summary>
    FileSystem FileSystem { get; }

    /// <summary>Returns whether the current IFileInfo object matches the search condition.</summary>
    bool Matches( SearchCondition conditions );
}

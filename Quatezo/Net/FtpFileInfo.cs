using System;
using Quatezo.IO;

namespace Quatezo.Net
{

    /// <summary>
    /// Remote file infromation.
    /// </summary>
    [Serializable]
    public class FtpFileInfo : Quatezo.IO.IFileInfo
    {
        private static FtpItemParseEventHandler _itemParse;
        private string _name;
        private readonly long _length;
        private readonly FtpFileType _type;
        private readonly string _symlinkPath;
        private readonly DateTime _lastWriteTime;
        private FtpFileOs _system;
        private readonly FtpFilePermissions _permissions;
        private readonly string _owner;
        private readonly string _group;
        private readonly System.IO.FileAttributes _attributes;
        private readonly Quatezo.IO.FileSystem _fileSystem;
        private readonly string _longName;

        /// <summary>
        /// This event occurs when the remote file listing is parsed.
        /// </summary>
        public static event FtpItemParseEventHandler ItemParse
        {
            // Lock-free add: retry until no other thread has replaced the delegate between the
            // read and the CompareExchange, so concurrent subscriptions are never lost.
            add
            {
                FtpItemParseEventHandler current = _itemParse;
                FtpItemParseEventHandler prev;
                do
                {
                    prev = current;
                    FtpItemParseEventHandler next = (FtpItemParseEventHandler)Delegate.Combine(prev, value);
                    current = global::System.Threading.Interlocked.CompareExchange(
                        ref _itemParse, next, prev);
                }
                while (!object.ReferenceEquals(current, prev));
            }
            // Same retry loop as add, so a concurrent add or remove cannot undo this removal.
            remove
            {
                FtpItemParseEventHandler current = _itemParse;
                FtpItemParseEventHandler prev;
                do
                {
                    prev = current;
                    FtpItemParseEventHandler next = (FtpItemParseEventHandler)Delegate.Remove(prev, value);
                    current = global::System.Threading.Interlocked.CompareExchange(
                        ref _itemParse, next, prev);
                }
                while (!object.ReferenceEquals(current, prev));
            }
        }

        /// <summary>
        /// Name of the item.
        /// </summary>
        /// <remarks>
        /// This does not include path of the file.
        /// </remarks>
        public string Name
        {
            get
            {
                return _name;
            }
        }

        /// <summary>
        /// Gets the file type.
        /// </summary>
        public FtpFileType Type
        {
            get
            {
                return _type;
            }
        }

        /// <summary>
        /// Gets the path of the linked file/folder, is the file/folder is a symbolic link.
        /// </summary>
        public string SymlinkPath
        {
            get
            {
                return _symlinkPath;
            }
        }

        /// <summary>
        /// Size of the item.
        /// </summary>
        public long Length
        {
            get
            {
                return _length;
            }
        }

        /// <summary>
        /// Last modification time.
        /// </summary>
        public DateTime LastWriteTime
        {
            get
            {
                return _lastWriteTime;
            }
        }

        /// <summary>
        /// Operating system of the remote host.
        /// </summary>
        /// <remarks>
        /// <para>
        /// Useful if the listing uses listing format unknown to Quatezo.net.
        /// </para>
        /// </remarks>
        public FtpFileOs System
        {
            get
            {
                return _system;
            }
            set
            {
                _system = value;
            }
        }

        /// <summary>
        /// Allowed operations for the item (for different types of users).
        /// </summary>
        public FtpFilePermissions Permissions
        {
            get
            {
                return _permissions;
            }
        }

        /// <summary>
        /// Allowed operations for the item (for different types of users), as a
        /// 9-character string similar to UNIX file system permissions representation
        /// </summary>
        public string PermissionsString
        {
            get
            {
                return GetPermissionsString(_permissions);
            }
        }

        /// <summary>
        /// Owner of the item.
        /// </summary>
        public string Owner
        {
            get
            {
                return _owner;
            }
        }

        /// <summary>
        /// Group of the owner of the item.
        /// </summary>
        public string Group
        {
            get
            {
                return _group;
            }
        }

        /// <summary>
        /// Creates new instance of the <see cref="FtpFileInfo"/> class.
        /// </summary>
        /// <param name="filename">Name of the file.</param>
        /// <param name="size">Size in bytes.</param>
        /// <param name="type">Item type</param>
        /// <param name="lastWriteTime">Date and time of last write operation.</param>
        public FtpFileInfo(Ftp fileSystem, string fullName, string filename, long size,
            FtpFileType type, DateTime lastWriteTime)
            : this(fileSystem, FtpFileOs.Unknown, fullName, filename, size, type, lastWriteTime,
            null, FtpFilePermissions.None, null, null)
        {
        }

        /// <summary>
        /// Creates new instance of the <see cref="FtpFileInfo"/> class.
        /// </summary>
        /// <param name="os">Information about the operating system of the remote host.</param>
        /// <param name="filename">Name of the file.</param>
        /// <param name="size">Size in bytes.</param>
        /// <param name="type">Item type</param>
        /// <param name="lastModified">Date and time of last modification.</param>
        /// <param name="symlinkPath">Path to the file to which the <paramref name="filename"/>
        /// symlinks, in a case of items that are symlinks.</param>
        public FtpFileInfo(Ftp fileSystem, FtpFileOs os, string fullName, string filename, long size,
            FtpFileType type, DateTime lastModified, string symlinkPath,
            FtpFilePermissions permissions, string owner, string group)
        {
            // Name must be non-empty because collections key items by Name.
            if (filename == null)
            {
                throw new ArgumentNullException("filename");
            }
            if (filename.Length == 0)
            {
                throw new ArgumentException("Argument cannot be empty.", "filename");
            }
            // A symlink path may be null for non-links, but an empty string is rejected so "no
            // target" has only one representation.
            if ((symlinkPath != null) && (symlinkPath.Length == 0))
            {
                throw new ArgumentException("Argument cannot be empty.", "symlinkPath");
            }
            if (size < 0)
            {
                throw new ArgumentOutOfRangeException("size", size, "Argument is out of range of valid values.");
            }
            // Enum.IsDefined stops casts of arbitrary integers to FtpFileType; the type-based
            // properties below rely on a defined value.
            if (!Enum.IsDefined(typeof(FtpFileType), type))
            {
                throw new ArgumentOutOfRangeException("type", type, "Argument is out of range of valid values.");
            }
            // Every symlink must carry its target path.
            if ((type == FtpFileType.Symlink) && (symlinkPath == null))
            {
                throw new ArgumentNullException("symlinkPath");
            }

            _fileSystem = fileSystem;
            _system = os;
            _name = filename;
            _fullName = fullName;
            _length = size;
            _type = type;
            _lastWriteTime = lastModified;
            _symlinkPath = symlinkPath;
            _permissions = permissions;
            _owner = owner;
            _group = group;

            // Attributes are fixed at construction, so they follow only the type: Normal, plus
            // Directory for directories. Symlinks to folders are not marked as directories.
            _attributes = global::System.IO.FileAttributes.Normal;
            if (IsDirectory)
            {
                _attributes |= global::System.IO.FileAttributes.Directory;
            }
        }

        /// <summary>
        /// Creates new instance of the <see cref="FtpFileInfo"/> class.
        /// </summary>
        /// <param name="filename">Name of the file.</param>
        /// <param name="size">Size in bytes.</param>
        /// <param name="type">Item type</param>
        /// <param name="lastModified">Date and time of last modification.</param>
        /// <param name="symlinkPath">Path to the file to which the <paramref name="filename"/>
        /// symlinks, in a case of items that are symlinks.</param>
        public FtpFileInfo(Ftp fileSystem, FtpFileOs os, string filename, long size,
            FtpFileType type, DateTime lastModified, string symlinkPath)
            : this(fileSystem, os, filename, filename, size, type, lastModified, symlinkPath, FtpFilePermissions.None, null, null)
        {
        }

        /// <summary>
        /// Creates new instance of the <see cref="FtpFileInfo"/> class.
        /// </summary>
        /// <param name="filename">Name of the file.</param>
        /// <param name="size">Size in bytes.</param>
        /// <param name="type">Item type</param>
        public FtpFileInfo(Ftp fileSystem, FtpFileOs os, string filename, long size, FtpFileType type)
            : this(fileSystem, os, filename, filename, size, type, DateTime.Now, null, FtpFilePermissions.None, null, null)
        {
        }

        /// <summary>
        /// Keeps the unparsed listing line, exposed as LongName; other constructors leave it null.
        /// </summary>
        public FtpFileInfo(Ftp fileSystem, string rawLine, FtpFileOs os, string filename, long size,
            FtpFileType type, DateTime lastModified, string symlinkPath, FtpFilePermissions permissions,
            string owner, string group)
            : this(fileSystem, os, filename, filename, size, type, lastModified, symlinkPath,
            permissions, owner, group)
        {
            _longName = rawLine;
        }

        /// <summary>
        /// Parses the listing line.
        /// </summary>
        /// <param name="rawLine">Line with item information.</param>
        /// <returns>Parsed item or <b>null</b> if the line does not represents an item.</returns>
        public static FtpFileInfo Parse(Ftp fileSystem, string rawLine)
        {
            return Parse(fileSystem, rawLine, FtpListingCommand.List);
        }

        /// <summary>
        /// Parses the listing line.
        /// </summary>
        /// <param name="rawLine">Line with item information.</param>
        /// <param name="listingType">Command used to obtain the listing.</param>
        /// <returns>Parsed item or <b>null</b> if the line does not represents an item.</returns>
        public static FtpFileInfo Parse(Ftp fileSystem, string rawLine, FtpListingCommand listingType)
        {
            // The built-in parser runs first, and its result, possibly null, is passed to handlers
            // so they can accept, replace or discard it.
            FtpFileInfo file = FtpListingParser.ParseItem(fileSystem, rawLine, listingType);
            // The delegate field is read twice, so a handler removed on another thread between the
            // check and the call could leave it null.
            if (_itemParse != null)
            {
                FtpItemParseEventArgs e = new FtpItemParseEventArgs(rawLine, file);
                _itemParse(null, e);
                // A handler setting Item to null drops the line from the listing.
                if (e.Item == null)
                {
                    return null;
                }
                // An item supplied by a handler instead of the parser is marked Custom so it can
                // be told apart from built-in parses.
                if (!object.ReferenceEquals(e.Item, file))
                {
                    e.Item.System = FtpFileOs.Custom;
                }
                return e.Item;
            }
            return file;
        }

        /// <summary>
        /// Returns name of the item.
        /// </summary>
        /// <returns>Name of the item.</returns>
        /// <remarks>
        /// This method is useful when you need to pas <b>FtpFileInfo</b> object to method waiting for
        /// <b>string</b> object.
        /// </remarks>
        public override string ToString()
        {
            return _name;
        }

        /// <summary>
        /// Determines whether the file matches a specified file mask.
        /// </summary>
        /// <param name="pattern">The mask against which the file is matched.</param>
        /// <returns><b>true</b> if file name matches specified pattern; otherwise <b>false</b>.</returns>
        public bool Matches(string pattern)
        {
            return FileSystemHelper.IsMatch(pattern, Name, true);
        }

        /// <summary>
        /// Determines whether the file matches a specified file mask.
        /// </summary>
        /// <param name="pattern">The mask against which the file is matched.</param>
        /// <param name="ignoreCase">A boolean value that indicates whether the case-sensitive or
        /// insensitive comparison will be performed.</param>
        /// <returns><b>true</b> if file name matches specified pattern; otherwise <b>false</b>.</returns>
        public bool Matches(string pattern, bool ignoreCase)
        {
            return FileSystemHelper.IsMatch(pattern, Name, ignoreCase);
        }

        /// <summary>
        /// Determines whether the file matches a specified file conditions.
        /// </summary>
        /// <param name="conditions">Seach conditions</param>
        /// <returns><b>true</b> if file matches specified seach conditions; otherwise <b>false</b>.</returns>
        public bool Matches(Quatezo.IO.SearchCondition conditions)
        {
            return (conditions == null) || conditions.Matches(this);
        }

        /// <summary>
        /// Returns whether the item is directory. Shortcut to comparison of <see cref="Type"/> property.
        /// </summary>
        public bool IsDirectory
        {
            get
            {
                return _type == FtpFileType.Directory;
            }
        }

        /// <summary>
        /// Returns whether the item is file. Shortcut to comparison of <see cref="Type"/> property.
        /// </summary>
        public bool IsFile
        {
            get
            {
                return _type == FtpFileType.File;
            }
        }

        /// <summary>
        /// Returns whether the item is symlink. Shortcut to comparison of <see cref="Type"/> property.
        /// </summary>
        public bool IsSymlink
        {
            get
            {
                return _type == FtpFileType.Symlink;
            }
        }

        DateTime Quatezo.IO.IFileInfo.CreationTime
        {
            // The FTP listing carries neither creation nor access time, so both report
            // DateTime.MinValue.
            get { return DateTime.MinValue; }
        }

        DateTime Quatezo.IO.IFileInfo.LastAccessTime
        {
            get { return DateTime.MinValue; }
        }

        bool Quatezo.IO.IFileInfo.IsArchiveItem
        {
            get { return false; }
        }

        private string _fullName;
        /// <summary>
        /// Name of the item including full path in remote file system.
        /// </summary>
        public string FullName
        {
            get { return _fullName; }
            internal set { _fullName = value; }
        }

        /// <summary>
        /// Renaming through the interface updates both full path and short name together so they
        /// stay consistent.
        /// </summary>
        void Quatezo.IO.IFileInfo.UpdateFullName(string newFullName)
        {
            _fullName = newFullName;
            _name = Quatezo.IO.FileSystemPath.GetRemoteFileName(_fullName);
        }

        /// <summary>
        /// Filesystem to which this item belongs.
        /// </summary>
        public Quatezo.IO.FileSystem FileSystem
        {
            get { return _fileSystem; }
        }

        /// <summary>
        /// Raw listing line.
        /// </summary>
        public string LongName
        {
            get { return _longName; }
        }

        /// <summary>
        /// Returns the attributes of the file.
        /// </summary>
        public System.IO.FileAttributes Attributes
        {
            get { return _attributes; }
        }

        /// <summary>
        /// Converts <see cref="FtpFilePermissions"/> into 9-character UNIX
        /// permissions string.
        /// </summary>
        /// <param name="permissions">Permissions to convert.</param>
        /// <returns>The 9-character string with file permissions.</returns>
        public static string GetPermissionsString(FtpFilePermissions permissions)
        {
            // Bits are read in groups of three from the lowest, and each character is prepended,
            // so the lowest group lands at the right end. For example, bits 0x1ED (octal 755) give
            // "rwxr-xr-x".
            int bits = (int)permissions;
            string str = "";
            for (int i = 0; i < 3; i++)
            {
                // Within each group bit 1 is execute, bit 2 write and bit 4 read; prepending in x,
                // w, r order yields the usual r, w, x left to right.
                if ((bits & (1 << (i * 3))) != 0)
                {
                    str = 'x' + str;
                }
                else
                {
                    str = '-' + str;
                }
                if ((bits & (2 << (i * 3))) != 0)
                {
                    str = 'w' + str;
                }
                else
                {
                    str = '-' + str;
                }
                if ((bits & (4 << (i * 3))) != 0)
                {
                    str = 'r' + str;
                }
                else
                {
                    str = '-' + str;
                }
            }
            return str;
        }
    }
}

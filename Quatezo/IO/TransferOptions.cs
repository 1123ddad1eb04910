/*
 * Options for a file transfer: recursion, directory creation, filtering, conflict and symlink
 * handling, comparison and timestamp settings, plus connection and authentication parameters for
 * each side. Every constructor chains into the eight-argument one, and the forms that take a
 * string wrap it in a NameSearchCondition. Fields that no constructor sets keep their defaults:
 * DeleteEmptyDirectories starts true, and the rest start false or null.
 */
namespace Quatezo.IO
{
    using System.Runtime.CompilerServices;

    public class TransferOptions
    {
        /// <summary>
        /// These internal switches are readable only inside this assembly, and no constructor sets
        /// them.
        /// </summary>
        internal bool _canThrow;
        internal bool _progressEnabled;
        internal bool _verbose;
        public bool BuildDirectoryTreeBeforeTransfer;
        public RecursionMode Recursive;
        public bool CreateEmptyDirectories;
        public SymlinksResolveAction SymlinksResolveAction;
        public FileExistsResolveAction FileExistsResolveAction;
        public SearchCondition SearchCondition;
        public FileComparer Comparer;
        public bool SetFileDateTime;
        public bool DeleteEmptyDirectories = true;
        public bool FailedOnSetFileDateTimeError;
        /// <summary>
        /// The connection and authentication parameters for each side are object arrays that stay
        /// null unless assigned.
        /// </summary>
        public object[] SrcConnectionParameters;
        public object[] SrcAuthenticationParameters;
        public object[] DestConnectionParameters;
        public object[] DestAuthenticationParameters;
        public bool MoveFiles;
        public bool SearchConditionCombinedWithMasksInSourcePath;
        /// <summary>Set by Synchronize: the transfer raises the sync events.</summary>
        internal bool SyncMode;
        /// <summary>Set by TransferFiles: a move within one file system, done by renaming.</summary>
        internal bool SameFileSystemMove;
        /// <summary>Set by TransferFiles: a same-file-system move of everything, directories renamed whole.</summary>
        internal bool MoveWithoutListing;

        public TransferOptions(bool buildTree, RecursionMode recursive, bool createEmptyDirectory, SearchCondition searchCondition, FileExistsResolveAction fileExistsResolveAction, SymlinksResolveAction symlinksResolveAction, FileComparer comparer, bool setFileDateTime)
        {
            this.BuildDirectoryTreeBeforeTransfer = buildTree;
            this.Recursive = recursive;
            this.CreateEmptyDirectories = createEmptyDirectory;
            this.SearchCondition = searchCondition;
            this.FileExistsResolveAction = fileExistsResolveAction;
            this.SymlinksResolveAction = symlinksResolveAction;
            this.Comparer = comparer;
            this.SetFileDateTime = setFileDateTime;
        }

        /// <summary>
        /// This form passes a null comparer to the primary constructor, so Comparer stays null.
        /// </summary>
        public TransferOptions(bool buildTree, RecursionMode recursive, bool createEmptyDirectory, SearchCondition searchCondition, FileExistsResolveAction fileExistsResolveAction, SymlinksResolveAction symlinksResolveAction, bool setFileDateTime) : this(buildTree, recursive, createEmptyDirectory, searchCondition, fileExistsResolveAction, symlinksResolveAction, null, setFileDateTime)
        {
        }

        /// <summary>
        /// A null pattern builds a NameSearchCondition with no masks, whose Matches accepts every
        /// entry. A blank pattern makes that constructor throw ArgumentException.
        /// </summary>
        public TransferOptions(bool buildTree, RecursionMode recursive, bool createEmptyDirectory, string searchPattern, FileExistsResolveAction fileExistsResolveAction, SymlinksResolveAction symlinksResolveAction, FileComparer comparer, bool setFileDateTime) : this(buildTree, recursive, createEmptyDirectory, new NameSearchCondition(searchPattern), fileExistsResolveAction, symlinksResolveAction, comparer, setFileDateTime)
        {
        }

        public TransferOptions(bool buildTree, RecursionMode recursive, bool createEmptyDirectory, string searchPattern, FileExistsResolveAction fileExistsResolveAction, SymlinksResolveAction symlinksResolveAction, bool setFileDateTime) : this(buildTree, recursive, createEmptyDirectory, new NameSearchCondition(searchPattern), fileExistsResolveAction, symlinksResolveAction, null, setFileDateTime)
        {
        }

        /// <summary>
        /// Defaults for the short forms: build the tree first, scan all subdirectories, create
        /// empty directories, skip symlinks and use no comparer.
        /// </summary>
        public TransferOptions(SearchCondition searchCondition, FileExistsResolveAction fileExistsResolveAction, bool setFileDateTime) : this(true, RecursionMode.ScanAllSubDirectories, true, searchCondition, fileExistsResolveAction, SymlinksResolveAction.Skip, null, setFileDateTime)
        {
        }

        public TransferOptions(string searchPattern, FileExistsResolveAction fileExistsResolveAction, bool setFileDateTime) : this(true, RecursionMode.ScanAllSubDirectories, true, new NameSearchCondition(searchPattern), fileExistsResolveAction, SymlinksResolveAction.Skip, null, setFileDateTime)
        {
        }

        /// <summary>
        /// The parameterless form also uses a null search condition, OverwriteAll for existing
        /// files, and no file date-time setting.
        /// </summary>
        public TransferOptions() : this(true, RecursionMode.ScanAllSubDirectories, true, (SearchCondition)null, FileExistsResolveAction.OverwriteAll, SymlinksResolveAction.Skip, null, false)
        {
        }
    }
}

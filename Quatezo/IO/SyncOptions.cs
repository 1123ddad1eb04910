/*
 * Settings for a synchronization. The defaults are the file-name comparer, scanning all
 * subdirectories, and a "*.*" name condition, which NameSearchCondition treats as matching every
 * name.
 */
namespace Quatezo.IO
{
    public class SyncOptions
    {
        private FileComparer _comparer = FileSystem.FileNameComparer;
        private bool _syncFileDateTime;
        private bool _syncFileAttributes;
        /// <summary>
        /// Starts true, and only code in this assembly can change it.
        /// </summary>
        internal bool _setDestinationFileLastWriteTimeToNow = true;
        private RecursionMode _recursive = RecursionMode.ScanAllSubDirectories;
        private SearchCondition _searchConditions = new NameSearchCondition("*.*");

        public FileComparer Comparer
        {
            get => 
                this._comparer;
            set => 
                this._comparer = value;
        }

        public bool SyncFileDateTime
        {
            get => 
                this._syncFileDateTime;
            set => 
                this._syncFileDateTime = value;
        }

        /// <summary>
        /// Internal alias of SyncFileDateTime: both properties read and write the same field.
        /// </summary>
        internal bool SetFileDateTime
        {
            get => 
                this._syncFileDateTime;
            set => 
                this._syncFileDateTime = value;
        }

        public bool SyncFileAttributes
        {
            get => 
                this._syncFileAttributes;
            set => 
                this._syncFileAttributes = value;
        }

        public RecursionMode Recursive
        {
            get => 
                this._recursive;
            set => 
                this._recursive = value;
        }

        public SearchCondition SearchConditions
        {
            get => 
                this._searchConditions;
            set => 
                this._searchConditions = value;
        }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using Quatezo.IO;

namespace Quatezo.Net
{

    /// <summary>
    /// List of <see cref="FtpFileInfo"/>.
    /// </summary>
    /// <remarks>
    /// The class is thread safe.
    /// </remarks>
    [Serializable]
    public class FtpFileInfoCollection : System.Collections.Generic.IList<FtpFileInfo>,
      System.Collections.Generic.ICollection<FtpFileInfo>,
      System.Collections.IEnumerable, System.Runtime.Serialization.ISerializable,
      Quatezo.IO.IFileInfoCollection, System.Collections.Generic.IList<Quatezo.IO.IFileInfo>
    {
        /// <summary>
        /// Number of files.
        /// </summary>
        internal int unfilteredCount;
        /// <summary>
        /// Built lazily and shared by every collection. Two threads may both create one, which is
        /// harmless since any instance sorts the same way.
        /// </summary>
        private static Quatezo.IO.DiskFileInfoCollection.FileInfoComparer s_defaultComparer;

        #region Explicit generic IList<IFileInfo> members
        int System.Collections.Generic.IList<Quatezo.IO.IFileInfo>.IndexOf(Quatezo.IO.IFileInfo item)
        {
            return _items.IndexOf(item);
        }

        void System.Collections.Generic.ICollection<Quatezo.IO.IFileInfo>.Add(Quatezo.IO.IFileInfo item)
        {
            Add((FtpFileInfo)item);
        }

        void System.Collections.Generic.ICollection<Quatezo.IO.IFileInfo>.CopyTo(Quatezo.IO.IFileInfo[] array, int index)
        {
            _items.CopyTo(array, index);
        }

        bool System.Collections.Generic.ICollection<Quatezo.IO.IFileInfo>.Contains(Quatezo.IO.IFileInfo item)
        {
            return _items.Contains(item);
        }

        /// <summary>
        /// Mirrors the typed Remove(FtpFileInfo) but returns false rather than throwing when the
        /// item is null or absent.
        /// </summary>
        bool System.Collections.Generic.ICollection<Quatezo.IO.IFileInfo>.Remove(Quatezo.IO.IFileInfo item)
        {
            lock (_items)
            {
                if (item != null)
                {
                    if (_items.Contains(item))
                    {
                        _items.Remove(item);
                        _itemsByName.Remove(item.Name);
                        return true;
                    }
                }
                return false;
            }
        }

        System.Collections.Generic.IEnumerator<Quatezo.IO.IFileInfo> System.Collections.Generic.IEnumerable<Quatezo.IO.IFileInfo>.GetEnumerator()
        {
            return DiskFileInfoCollection.Create<Quatezo.IO.IFileInfo>(GetEnumerator());
        }

        /// <summary>
        /// The setter rejects a name held by another item and removes the name of the item being
        /// replaced from the lookup.
        /// </summary>
        Quatezo.IO.IFileInfo System.Collections.Generic.IList<Quatezo.IO.IFileInfo>.this[int index]
        {
            get
            {
                return (Quatezo.IO.IFileInfo)_items[index];
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                // A new value is rejected if its name is already present on an item other than
                // the one at the same index.
                Quatezo.IO.IFileInfo old = (Quatezo.IO.IFileInfo)_items[index];
                if (_itemsByName.ContainsKey(value.Name) && _itemsByName[value.Name] != old)
                {
                    throw new ArgumentException(string.Format(
                        "SftpFileInfoCollection already contains file '{0}'.",
                        value.Name));
                }
                _items[index] = value;
                _itemsByName.Remove(old.Name);
                _itemsByName[value.Name] = value;
            }
        }

        void System.Collections.Generic.IList<Quatezo.IO.IFileInfo>.Insert(
            int index, Quatezo.IO.IFileInfo item)
        {
            Insert(index, (FtpFileInfo)item);
        }

        bool System.Collections.Generic.ICollection<Quatezo.IO.IFileInfo>.IsReadOnly
        {
            get { return false; }
        }
        #endregion

        #region Private members
        /// <summary>
        /// _items keeps order and _itemsByName gives lookup by name; every add and remove must
        /// update both, or lookups and enumeration disagree. _items is also the lock object.
        /// </summary>
        private readonly Hashtable _itemsByName = new Hashtable();
        private readonly ArrayList _items = new ArrayList();
        #endregion

        #region Public methods
        /// <summary>
        /// Creates a new instance of the <see cref="FtpFileInfoCollection"/> class.
        /// </summary>
        public FtpFileInfoCollection()
        {
        }

        /// <summary>
        /// Creates a new instance of the <see cref="FtpFileInfoCollection"/> class and
        /// fills it with parsed items from the directory listing.
        /// </summary>
        /// <param name="rawList">The directory listing.</param>
        public FtpFileInfoCollection(string[] rawList)
            : this(rawList, FtpListingCommand.List)
        {
        }

        /// <summary>
        /// Creates a new instance of the <see cref="FtpFileInfoCollection"/> class and
        /// fills it with parsed items from the directory listing.
        /// </summary>
        /// <param name="rawList">The directory listing.</param>
        /// <param name="listingType">Command used to obtain the listing.</param>
        public FtpFileInfoCollection(string[] rawList, FtpListingCommand listingType)
            : this()
        {
            // Each line goes through FtpListingParser, which adds parsed items to this collection.
            // Lines that are not items, like headers or totals, are expected to add nothing.
            if (rawList == null)
            {
                throw new ArgumentNullException("rawList");
            }
            FtpFileInfoCollector parser = new FtpFileInfoCollector(this, listingType);
            for (int i = 0; i < rawList.Length; i++)
            {
                parser.ParseLine(rawList[i]);
            }
        }

        /// <summary>
        /// Used by Clone so the copy gets its own list and table while sharing the FtpFileInfo
        /// objects.
        /// </summary>
        private FtpFileInfoCollection(ArrayList items, Hashtable keys)
        {
            _itemsByName = keys;
            _items = items;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FtpFileInfoCollection"/> class
        /// with serialized data.
        /// </summary>
        /// <param name="info">The <see cref="System.Runtime.Serialization.SerializationInfo"/>
        /// that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="System.Runtime.Serialization.StreamingContext"/>
        /// that contains contextual information about the source or destination.</param>
        public FtpFileInfoCollection(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
        {
            // Only the list is serialized; the name table is rebuilt here. If two items share a
            // name, the first one wins the lookup, while both stay in the list.
            _itemsByName = new Hashtable();
            _items = (ArrayList)info.GetValue(
                "itemList", typeof(ArrayList));
            for (int i = 0; i < _items.Count; i++)
            {
                FtpFileInfo file = (FtpFileInfo)_items[i];
                if (!_itemsByName.Contains(file.Name))
                {
                    _itemsByName.Add(file.Name, file);
                }
            }
        }

        /// <summary>
        /// When overridden in a derived class, sets the
        /// <see cref="System.Runtime.Serialization.SerializationInfo"/> with
        /// information about the exception.</summary>
        /// <param name="info">The <see cref="System.Runtime.Serialization.SerializationInfo"/>
        /// that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="System.Runtime.Serialization.StreamingContext"/>
        /// that contains contextual information about the source or destination.</param>
        [System.Security.SecurityCritical]
        public void GetObjectData(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
        {
            // The name table is left out because it can be rebuilt from the list on
            // deserialization.
            info.AddValue("itemList", _items);
        }

        /// <summary>
        /// Creates a shallow copy of the <see cref="FtpFileInfoCollection"/> object.
        /// </summary>
        /// <returns>A shallow copy of the <see cref="FtpFileInfoCollection"/> object.</returns>
        public FtpFileInfoCollection Clone()
        {
            return new FtpFileInfoCollection(
                (ArrayList)_items.Clone(),
                (Hashtable)_itemsByName.Clone()
            );
        }
        #endregion

        #region IEnumerable<FtpFileInfo> Members
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Returns enumerator that can iterate the collection.
        /// </summary>
        /// <returns>An enumerator that can iterate the collection.</returns>
        public System.Collections.Generic.IEnumerator<FtpFileInfo> GetEnumerator()
        {
            return DiskFileInfoCollection.Create<FtpFileInfo>(_items.GetEnumerator());
        }

        /// <summary>
        /// Returns enumerator that can iterate a range of the collection.
        /// </summary>
        /// <returns>An enumerator that can iterate a range of the collection.</returns>
        public System.Collections.IEnumerator GetEnumerator(int index, int count)
        {
            return _items.GetEnumerator(index, count);
        }
        #endregion

        #region ICollection<FtpFileInfo> Members

        /// <summary>
        /// Gets an object that can be used to synchronize access to the collection.
        /// </summary>
        public virtual object SyncRoot
        {
            // Returns the same object the collection locks on internally, so outside locking on it
            // excludes the collection's own locked operations.
            get
            {
                return _items;
            }
        }

        /// <summary>
        /// Used while filling from a listing: duplicate names are skipped silently instead of
        /// throwing as Add does. It takes no lock.
        /// </summary>
        internal void AddIfNew(FtpFileInfo item)
        {
            if (!_itemsByName.Contains(item.Name))
            {
                _items.Add(item);
                _itemsByName.Add(item.Name, item);
            }
        }

        /// <summary>
        /// Adds an item to the <see cref="FtpFileInfoCollection"/>.
        /// </summary>
        /// <param name="item">The object to add to the <see cref="FtpFileInfoCollection"/>.</param>
        /// <remarks>
        /// Item cannot be <c>null</c> or already contained in the collection.
        /// </remarks>
        public void Add(FtpFileInfo item)
        {
            // The null and duplicate checks are made under the lock so another thread cannot add
            // the same name between the check and the add.
            lock (_items)
            {
                if (item == null)
                {
                    throw new ArgumentNullException("item");
                }
                if (_itemsByName.Contains(item.Name))
                {
                    throw new ArgumentException(string.Format(
                        "SftpFileInfoCollection already contains file '{0}'.",
                        item.Name));
                }
                else
                {
                    _items.Add(item);
                    _itemsByName.Add(item.Name, item);
                }
            }
        }

        /// <summary>
        /// Removes item from the collection.
        /// </summary>
        /// <param name="item">Item to remove from the collection.</param>
        /// <remarks>
        /// Item cannot be <c>null</c> and must be contained in the collection.
        /// </remarks>
        public void Remove(FtpFileInfo item)
        {
            lock (_items)
            {
                if (item == null)
                {
                    throw new ArgumentNullException("item");
                }
                // Presence is tested by reference in the list, not by name, so a different object
                // with the same name is not removed.
                if (!_items.Contains(item))
                {
                    throw new ArgumentException(
                        "SftpFileInfoCollection does not contain the item.");
                }
                _items.Remove(item);
                _itemsByName.Remove(item.Name);
            }
        }

        bool System.Collections.Generic.ICollection<FtpFileInfo>.Remove(FtpFileInfo item)
        {
            lock (_items)
            {
                if (item != null)
                {
                    if (_items.Contains(item))
                    {
                        _items.Remove(item);
                        _itemsByName.Remove(item.Name);
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Removes item from the collection.
        /// </summary>
        /// <param name="name">Name of the item to remove from the collection.</param>
        public void Remove(string name)
        {
            lock (_items)
            {
                if (name == null)
                {
                    throw new ArgumentNullException("name");
                }
                // Hashtable returns null for a missing key, which serves as the "not found" test
                // here.
                FtpFileInfo item = (FtpFileInfo)_itemsByName[name];
                if (item == null)
                {
                    throw new ArgumentException(string.Format(
                        "SftpFileInfoCollection does not contain file '{0}'.",
                        name));
                }
                _items.Remove(item);
                _itemsByName.Remove(name);
            }
        }

        /// <summary>
        /// Remove an item at a specified index from the collection.
        /// </summary>
        /// <param name="index">Index of an item that should be removed from collection.</param>
        public void RemoveAt(int index)
        {

            lock (_items)
            {
                // The range check and the removal happen under the same lock so the index cannot
                // go stale between them; Remove locks again, which works because Monitor is
                // reentrant.
                if ((index < 0) || (index >= _items.Count))
                {
                    throw new ArgumentOutOfRangeException(
                        "index", index, "Argument is out of range of valid values.");
                }
                Remove((FtpFileInfo)_items[index]);
            }
        }

        /// <summary>
        /// Gets number of items in the collection.
        /// </summary>
        public int Count
        {
            get
            {
                return _items.Count;
            }
        }

        /// <summary>
        /// Gets or sets the element at the specified index.
        /// </summary>
        public FtpFileInfo this[int index]
        {
            get
            {
                return (FtpFileInfo)_items[index];
            }
            // Same rule as the IFileInfo indexer: the old item's name is removed from the lookup
            // after replacement.
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                Quatezo.IO.IFileInfo old = (Quatezo.IO.IFileInfo)_items[index];
                if (_itemsByName.ContainsKey(value.Name) && _itemsByName[value.Name] != old)
                {
                    throw new ArgumentException(string.Format(
                        "SftpFileInfoCollection already contains file '{0}'.",
                        value.Name));
                }
                _items[index] = value;
                _itemsByName.Remove(old.Name);
                _itemsByName[value.Name] = value;
            }
        }

        /// <summary>
        /// Gets item with a specified name.
        /// </summary>
        public FtpFileInfo this[string name]
        {
            get
            {
                // Returns null, not an exception, for an unknown name; lookup is exact and
                // case-sensitive unless the table was built otherwise.
                return (FtpFileInfo)_itemsByName[name];
            }
        }

        /// <summary>
        /// Returns total size of files in the collection in bytes.
        /// </summary>
        /// <returns>Total size of files in the collection in bytes.</returns>
        public long GetTotalSize()
        {
            lock (_items)
            {
                long totalSize = 0;
                for (int i = 0; i < _items.Count; i++)
                {
                    FtpFileInfo item = (FtpFileInfo)_items[i];
                    // Only regular files are counted; directories and symlinks add nothing,
                    // whatever Length they report. An empty collection gives 0.
                    if (item.IsFile)
                    {
                        totalSize += item.Length;
                    }
                }
                return totalSize;
            }
        }

        /// <summary>
        /// Filter items in the collection matching filter specified with regular expression.
        /// </summary>
        /// <param name="regExp">Regular expression.</param>
        /// <returns>Array of names of items that matched the filter.</returns>
        public string[] Filter(System.Text.RegularExpressions.Regex regExp)
        {
            if (regExp == null)
            {
                throw new ArgumentNullException("regExp");
            }
            // Results are collected under the lock, but the array is built after releasing it so
            // the lock is held no longer than needed.
            ArrayList filtered = new ArrayList();
            lock (_items)
            {
                for (int i = 0; i < _items.Count; i++)
                {
                    FtpFileInfo item = (FtpFileInfo)_items[i];
                    if (regExp.Match(item.Name).Success)
                    {
                        filtered.Add(item.Name);
                    }
                }
            }
            return (string[])filtered.ToArray(typeof(string));
        }

        /// <summary>
        /// Filter items in the collection matching filter specified with mask (wildcards).
        /// </summary>
        /// <param name="searchPattern">Filter in a form of mask.</param>
        /// <param name="caseSensitive"><c>true</c> for case sensitive filter; otherwise, <c>false</c>.</param>
        /// <returns>Array of names of items that matched the filter.</returns>
        public string[] Filter(string searchPattern, bool caseSensitive)
        {
            if (searchPattern == null)
            {
                throw new ArgumentNullException("searchPattern");
            }
            if (searchPattern.Length == 0)
            {
                throw new ArgumentException(
                    "Argument cannot be empty.", "searchPattern");
            }
            // Mask characters are validated before conversion so invalid input fails with a clear
            // message instead of an odd regex.
            if (searchPattern.IndexOfAny(Quatezo.IO.FileSystemPath.InvalidMaskChars) >= 0)
            {
                throw new ArgumentException("Illegal characters in mask.", "searchPattern");
            }
            System.Text.RegularExpressions.Regex regExp = Quatezo.IO.FileSystemPath.MaskToRegex(searchPattern, caseSensitive);
            return Filter(regExp);
        }

        /// <summary>
        /// Filter items in the collection matching filter specified with mask (wildcards).
        /// </summary>
        /// <param name="searchPattern">Filter in a form of mask.</param>
        /// <returns>Array of names of items that matched the filter.</returns>
        public string[] Filter(string searchPattern)
        {
            // Filtering by mask alone is case-insensitive.
            return Filter(searchPattern, false);
        }

        /// <summary>
        /// Filter the collection of items.
        /// </summary>
        public FtpFileInfo[] Filter(Quatezo.IO.SearchCondition searchConditions)
        {
            List<FtpFileInfo> files = new List<FtpFileInfo>();
            // A null condition matches every item. This loop takes no lock, so a concurrent change
            // makes the enumeration throw.
            foreach (FtpFileInfo file in _items)
            {
                if ((searchConditions == null) || searchConditions.Matches(file))
                {
                    files.Add(file);
                }
            }
            return files.ToArray();
        }

        /// <summary>
        /// Copies the entire collection to a compatible one-dimensional array, starting at the
        /// specified index of the target array.
        /// </summary>
        /// <param name="array">The one-dimensional that is the destination of the elements copied
        /// from collection.</param>
        /// <param name="index">The index in array at which copying begins.</param>
        public void CopyTo(Array array, int index)
        {
            _items.CopyTo(array, index);
        }

        /// <summary>
        /// Copies the entire collection to a compatible one-dimensional array, starting at the
        /// specified index of the target array.
        /// </summary>
        /// <param name="array">The one-dimensional that is the destination of the elements copied
        /// from collection.</param>
        /// <param name="index">The index in array at which copying begins.</param>
        public void CopyTo(FtpFileInfo[] array, int index)
        {
            _items.CopyTo(array, index);
        }

        /// <summary>
        /// Returns index of specified item in the list.
        /// </summary>
        /// <param name="item">Item.</param>
        /// <returns>Index of item in collection or -1 if the collection does not contain specified item.</returns>
        public int IndexOf(FtpFileInfo item)
        {
            return _items.IndexOf(item);
        }

        /// <summary>
        /// Inserts item into specific position in the collection.
        /// </summary>
        /// <param name="index">Index in collection where the new item should be inserted.</param>
        /// <param name="item">Item to insert to the collection.</param>
        public void Insert(int index, FtpFileInfo item)
        {
            // Like Add, Insert makes its duplicate check and insert under the lock.
            lock (_items)
            {
                if (item == null)
                {
                    throw new ArgumentNullException("item");
                }
                if (_itemsByName.Contains(item.Name))
                {
                    throw new ArgumentException(string.Format(
                        "SftpFileInfoCollection already contains file '{0}'.",
                        item.Name));
                }
                _items.Insert(index, item);
                _itemsByName.Add(item.Name, item);
            }
        }

        bool System.Collections.Generic.ICollection<FtpFileInfo>.IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Removes all items from the collection.
        /// </summary>
        public void Clear()
        {
            // Both containers are cleared under the lock, so no locked writer runs between them.
            lock (_items)
            {
                _items.Clear();
                _itemsByName.Clear();
            }
        }

        /// <summary>
        /// Determines whether the collection contains the specific item.
        /// </summary>
        public bool Contains(FtpFileInfo item)
        {
            return _items.Contains(item);
        }
        #endregion

        #region Quatezo.IO.IFileInfoCollection Members

        /// <summary>
        /// Counts items before any filtering, as set by the code that fills the collection; it is
        /// not kept in step with Add or Remove.
        /// </summary>
        int Quatezo.IO.IFileInfoCollection.UnfilteredCount
        {
            get { return unfilteredCount; }
        }

        public Quatezo.IO.IFileInfo[] ToArray()
        {
            FtpFileInfo[] cache = new FtpFileInfo[_items.Count];
            for (int i = 0; i < _items.Count; i++)
            {
                cache[i] = (FtpFileInfo)_items[i];
            }
            return cache;
        }
        #endregion


        /// <summary>
        /// Sorts the entire ArrayList using a comparer that by default sorts folder above files
        /// and orders name alphabetically.
        /// </summary>
        /// <exception cref="ArgumentException">The implementation of comparer caused an error during the sort.
        /// For example, comparer might not return 0 when comparing an item with itself.</exception>
        public void Sort()
        {
            lock (_items)
            {
                // Sorting reorders only the list; the name table is unaffected because it does not
                // depend on position.
                if (s_defaultComparer == null)
                {
                    s_defaultComparer = new Quatezo.IO.DiskFileInfoCollection.FileInfoComparer();
                }
                _items.Sort(s_defaultComparer);
            }
        }

        /// <summary>
        /// Sorts the elements in the entire collection using the specified comparer.
        /// </summary>
        /// <param name="comparer">Comparer that defines criteria for sorting. If null
        /// comparer that by default sorts folder above files and orders file names alphabetically.</param>
        /// <exception cref="ArgumentException">The implementation of comparer caused an error during the sort.
        /// For example, comparer might not return 0 when comparing an item with itself.</exception>
        public void Sort(IComparer comparer)
        {
            // A null comparer means the shared default: folders before files, then names in
            // alphabetical order.
            if (comparer == null)
            {
                if (s_defaultComparer == null)
                {
                    s_defaultComparer = new Quatezo.IO.DiskFileInfoCollection.FileInfoComparer();
                }
                comparer = s_defaultComparer;
            }
            lock (_items)
            {
                _items.Sort(comparer);
            }
        }

        /// <summary>
        /// Sorts the elements in a range of elements in the collection using the specified comparer.
        /// </summary>
        /// <param name="index"> The zero-based starting index of the range to sort.</param>
        /// <param name="count"> The length of the range to sort. </param>
        /// <param name="comparer"> The <see cref="IComparer"/> implementation to use when comparing elements.
        /// -or-<see langword="null"/> to use the default comparer that by default sorts folder
        /// above files and orders name alphabetically.
        /// </param>
        /// <exception cref="ArgumentException">The implementation of comparer caused an error during the sort.
        /// For example, comparer might not return 0 when comparing an item with itself.</exception>
        public void Sort(int index, int count, IComparer comparer)
        {
            if (comparer == null)
            {
                if (s_defaultComparer == null)
                {
                    s_defaultComparer = new Quatezo.IO.DiskFileInfoCollection.FileInfoComparer();
                }
                comparer = s_defaultComparer;
            }
            lock (_items)
            {
                _items.Sort(index, count, comparer);
            }
        }
    }
}

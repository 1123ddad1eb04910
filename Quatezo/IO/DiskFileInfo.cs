using System;
using System.IO;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Text.RegularExpressions;

namespace Quatezo.IO
{
	/// <summary>
	/// DiskFileInfo class represents a file or a directory in the disk file system
	/// with information such as name, full path, size, date and time, file attributes, etc.
	/// </summary>
	/// <remarks>
	/// DiskFileInfo class wraps the features of the <see cref="System.IO.FileInfo"/> and
	/// <see cref="System.IO.DirectoryInfo"/> and <see cref="System.IO.FileSystemInfo"/> classes
	/// and presents abstract methods and properties for the use in the abstract file system functions.
	/// </remarks>
	public class DiskFileInfo : IFileInfo
	{
		/// <summary>
		/// Null for items built by the internal constructor or from a path plus values.
		/// LastAccessTime and CreationTime read from it and throw when it is null.
		/// </summary>
		System.IO.FileSystemInfo fileInfo;
		string fullName;
		string name;
		/// <summary>
		/// These values are captured once, at construction or in UpdateFullName. Later changes on
		/// disk are not reflected.
		/// </summary>
		long length;
		FileAttributes attributes = 0;
		DateTime lastWriteTime;

		internal DiskFileInfo()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DiskFileInfo"/> class, which serves
		/// as a wrapper for the <see cref="System.IO.FileSystemInfo"/> object, supporting
		/// stock .NET 'Framework 1.1' <see cref="System.IO.FileSystemInfo"/> classes,
		/// which could not be modified to work with the component functionality.
		/// </summary>
		/// <remarks>
		/// Use this constructor only when you work with the native .NET classes.
		/// </remarks>
		/// <param name="fileInfo">The file system info.</param>
		public DiskFileInfo(System.IO.FileSystemInfo fileInfo)
		{
			this.fileInfo = fileInfo;
			// Attributes are copied so that IsFile and IsDirectory can answer without touching the
			// disk again.
			this.attributes = this.fileInfo.Attributes;

			// Only FileInfo has a length, so a directory wrapped here keeps a length of 0.
			System.IO.FileInfo fi = fileInfo as System.IO.FileInfo;
            if (fi != null)
                this.length = fi.Length;
			this.fullName = this.fileInfo.FullName;
			this.name = this.fileInfo.Name;
			this.lastWriteTime = this.fileInfo.LastWriteTime;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DiskFileInfo"/> class, which
		/// serves for the create the file system info instances from the disk file system.
		/// </summary>
		/// <remarks>
		/// Use this constructor only when you work with the native .NET classes.
		/// </remarks>
		/// <param name="path">The file or folder path.</param>
		public DiskFileInfo(string path)
		{
			System.IO.FileInfo fi = new System.IO.FileInfo(path);
			this.fileInfo = fi;
			this.attributes = fi.Attributes;
			// FileInfo.Length throws FileNotFoundException when the path does not exist or names a
			// directory, so this constructor accepts only existing files.
			this.length = fi.Length;
			this.lastWriteTime = fi.LastWriteTime;

			this.fullName = fi.FullName;
			this.name = fi.Name;
		}

		//Initializes a new instance of the class with the file information.
		/// <summary>
		/// Initializes a new instance of the <see cref="DiskFileInfo"/> class from 
		/// the specified file information.
		/// </summary>
		/// <param name="path">The path to create the <see cref="DiskFileInfo"/> object to.</param>
		/// <param name="attrs">The attributes of the file information object to create.</param>
		/// <param name="size">The size of the file information object to create.</param>
		/// <param name="lastWriteTime">The last file modification date and time.</param>
		public DiskFileInfo(string path, FileAttributes attrs, long size, DateTime lastWriteTime)
		{
			// GetFullPath would throw on invalid path characters, so such a path is kept as given.
			// Any other path is resolved against the process's current directory. No disk access
			// happens, so fileInfo stays null.
			fullName = path.IndexOfAny(System.IO.Path.GetInvalidPathChars())!=-1 ? path : System.IO.Path.GetFullPath(path);
			// The name comes from the original path, split at either separator. "C:\data\a.txt"
			// gives "a.txt", and a path that ends in a separator gives an empty name.
			int n = path.LastIndexOfAny(new char[] { '\\', '/' });
			this.name = n == -1 ? path : path.Substring(n+1);
			this.attributes = attrs;
			this.length = size;
			this.lastWriteTime = lastWriteTime;
		}

		/// <summary>
		/// Gets the name of the file.
		/// </summary>
		/// <returns>The name of the file.</returns>
		public string Name
		{
			get { return name; }
		}

		/// <summary>
		/// Disk items never report a symlink target.
		/// </summary>
		string IFileInfo.SymlinkPath
		{
			get { return null;	}
		}

		/// <summary>
		/// Gets the full path of the file.
		/// </summary>
		/// <returns>The full path of the file.</returns>
		public string FullName
		{
			get { return fullName; }
		}

		/// <summary>
		/// Gets the long file name (including the full path) for file information.
		/// </summary>
		/// <returns>The long file name (including the full path) file.</returns>
		public string LongName
		{
			get { return fullName; }
		}

		void IFileInfo.UpdateFullName(string value)
		{
			System.IO.FileInfo fi = new System.IO.FileInfo(value);
			fileInfo = fi;
			this.attributes = fileInfo.Attributes;

			// Length is refreshed only when the file exists; otherwise the previous length is kept
			// while the other fields are re-read.
			if (fi.Exists)
				length = fi.Length;
			fullName = fileInfo.FullName;
			name = fileInfo.Name;
			lastWriteTime = fileInfo.LastWriteTime;
		}

		/// <summary>
		/// Gets an object that indicates the last access date and time of the file.
		/// </summary>
		public DateTime LastAccessTime
		{
			get
			{
				if (fileInfo == null)
					throw new FileOperationException(string.Format("This '{0}' property is not available for file '{1}' because it does not exist or inaccessible.", "LastAccessTime", fullName), FileOperationExceptionStatus.InvalidOperation);

				return fileInfo.LastAccessTime;
			}
		}

		/// <summary>
		/// Gets an object that indicates the last modification date and time of the file.
		/// </summary>
		public DateTime LastWriteTime
		{
			get { return lastWriteTime;	}
		}

		/// <summary>
		/// Gets an object that indicates the creation date and time of the file.
		/// </summary>
		public DateTime CreationTime
		{
			get
			{
				if (fileInfo == null)
					throw new FileOperationException(string.Format("This '{0}' property is not available for file '{1}' because it does not exist or inaccessible.", "CreationTime", fullName), FileOperationExceptionStatus.InvalidOperation);

				return fileInfo.CreationTime;
			}
		}

		/// <summary>
		/// Gets the size of the file, in bytes.
		/// </summary>
		public long Length
		{
			get { return length; }
		}

		/// <summary>
		/// Gets a value indicating whether the information object is associated with a file (not with a subfolder).
		/// </summary>
		public bool IsFile
		{
            // IsFile and IsDirectory are exact complements on the Directory bit, so every item is
            // one or the other and never a symlink. A condition limited to Symlink therefore never
            // applies to these items.
            get { return (attributes & FileAttributes.Directory) == 0; }
		}

        /// <summary>
        /// Gets a value indicating whether the information object is associated with a folder (subfolder).
        /// </summary>
		public bool IsDirectory
		{
			get { return (attributes & FileAttributes.Directory) == FileAttributes.Directory;	}
		}

		bool IFileInfo.IsSymlink
		{
			get { return false; }
		}

		bool IFileInfo.IsArchiveItem
		{
			get { return false; }
		}

		/// <summary>
		/// Gets the attributes of the file.
		/// </summary>
		public FileAttributes Attributes
		{
			get { return attributes; }
		}

		FileSystem IFileInfo.FileSystem
		{
			get { return DiskFileSystem.Default; }
		}
		
        /// <summary>
        /// Determines whether the file is associated with all masks,
        /// and whether the file modification time is within the expected range.
        /// </summary>
        /// <param name="conditions">The file system search conditions.</param>
        /// <returns><c>true</c> if the file is matched; otherwise <c>false</c>.</returns>
		public bool Matches(SearchCondition conditions)
		{
			// A null condition matches every item.
			return conditions == null || conditions.Matches(this);
		}

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
		public override string ToString()
		{
			return fullName;
		}
	}

	/// <summary>
	/// Represents a collection of <see cref="DiskFileInfo"/> objects.
	/// </summary>
	public class DiskFileInfoCollection : IFileInfoCollection, IList<IFileInfo>, IList<DiskFileInfo>
	{
		/// <summary>
		/// Members that cast elements to DiskFileInfo assume every item added through the IFileInfo
		/// interface is a DiskFileInfo. DiskFileInfo does not override Equals, so Contains, IndexOf
		/// and Remove compare by reference, and two objects for the same path count as different
		/// items.
		/// </summary>
		private readonly ArrayList itemList;
        /// <summary>
        /// Set outside this class; Add, Remove and Clear leave it unchanged.
        /// </summary>
        internal int unfilteredCount;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="DiskFileInfoCollection"/> class.
		/// </summary>
		public DiskFileInfoCollection()
		{
			itemList = new ArrayList();
		}

		/// <summary>
		/// Creates a standard .NET arrays with all the collection items.
		/// </summary>
		/// <returns>The array of file list items.</returns>
		public IFileInfo[] ToArray()
		{
			// Builds a new array on each call, so later changes to the collection do not affect
			// it.
			return (IFileInfo[])itemList.ToArray(typeof(IFileInfo));
		}

        /// <summary>
        /// Adds an object to the end of the <see cref="DiskFileInfoCollection"/>.
        /// </summary>
        /// <param name="item">The file to add.</param>
		public void Add(DiskFileInfo item)
		{
            lock (itemList)
            {
                if (item == null)
                    throw new ArgumentNullException("item");

                itemList.Add(item);
            }
		}

		int IList<IFileInfo>.IndexOf(IFileInfo item)
		{
			return itemList.IndexOf(item);
		}
		void ICollection<IFileInfo>.Add(IFileInfo item)
		{
			lock (itemList)
			{
				if (item == null)
					throw new ArgumentNullException("item");

				itemList.Add(item);
			}
		}

        void ICollection<IFileInfo>.CopyTo(IFileInfo[] array, int arrayIndex)
        {
			itemList.CopyTo(array, arrayIndex);
        }
		
		bool ICollection<IFileInfo>.Contains(IFileInfo item)
		{
			return itemList.Contains(item);
		}
		
		/// <summary>
		/// Unlike the public Remove, this returns false for null or absent items instead of
		/// throwing.
		/// </summary>
		bool ICollection<IFileInfo>.Remove(IFileInfo item)
		{
			lock (itemList)
			{
				if (item == null)
					return false;

				if (!itemList.Contains(item))
					return false;

				itemList.Remove(item);
				return true;
			}
		}

        IEnumerator<IFileInfo> IEnumerable<IFileInfo>.GetEnumerator()
        {
            return CastEnumerator<IFileInfo>(GetEnumerator());
        }
		
		IFileInfo IList<IFileInfo>.this[int index]
		{
			get { return (IFileInfo)itemList[index]; }
			set { itemList[index] = value; }
		}

		void IList<IFileInfo>.Insert(int index, IFileInfo item)
		{
			if (item == null)
			    throw new ArgumentNullException("item");

			itemList.Insert(index, item);
		}
		bool ICollection<IFileInfo>.IsReadOnly
		{
			get { return false; }
		}

		/// <summary>
		/// Clears this instance.
		/// </summary>
		public void Clear()
		{
			itemList.Clear();
		}

        /// <summary>
        /// Determines whether the <see cref="DiskFileInfoCollection"/> contains the specified value.
        /// </summary>
        /// <param name="item">The value to check.</param>
        /// <returns>Returns <b>true</b>, if the <see cref="DiskFileInfoCollection"/> contains the specified value, else returns <b>false</b>.</returns>
		public bool Contains(DiskFileInfo item)
		{
			return itemList.Contains(item);
		}

        /// <summary>
        /// Copies the elements of <see cref="DiskFileInfoCollection"/> to an <see cref="T:System.Array"/> starting at a particular index.
        /// </summary>
        /// <param name="array">The one-dimensional <see cref="T:System.Array"/> that is the destination of the elements copied from <see cref="DiskFileInfoCollection"/>. The <see cref="T:System.Array"/> must have zero-based indexing.</param>
        /// <param name="index">The zero-based index in the destination array at which copying begins.</param>
		public void CopyTo(Array array, int index)
		{
			itemList.CopyTo(array, index);
		}

        /// <summary>
        /// Copies the elements of <see cref="DiskFileInfoCollection"/> to an <see cref="T:System.Array"/> starting at a particular index.
        /// </summary>
        /// <param name="array">The one-dimensional <see cref="T:System.Array"/> that is the destination of the elements copied from <see cref="DiskFileInfoCollection"/>. The <see cref="T:System.Array"/> must have zero-based indexing.</param>
        /// <param name="index">The zero-based index in the destination array at which copying begins.</param>
        public void CopyTo(DiskFileInfo[] array, int index)
        {
			itemList.CopyTo(array, index);
        }

		/// <summary>
		/// Returns an enumerator that can iterate through the <see cref="DiskFileInfoCollection"/> list.
		/// </summary>
		/// <returns>An enumerator that can iterate through the <see cref="DiskFileInfo"/> list.</returns>
		public IEnumerator GetEnumerator()
		{
			return itemList.GetEnumerator();
		}
		
		bool ICollection<DiskFileInfo>.Remove(DiskFileInfo item)
		{
			lock (itemList)
			{
				if (item == null)
					return false;

				if (!itemList.Contains(item))
					return false;

				itemList.Remove(item);
				return true;
			}
		}

		IEnumerator<DiskFileInfo> IEnumerable<DiskFileInfo>.GetEnumerator()
		{
			return CastEnumerator<DiskFileInfo>(GetEnumerator());
		}

		/// <summary>
		/// An iterator block: nothing runs until the first MoveNext, so cast failures surface
		/// during enumeration. The ArrayList enumerator throws InvalidOperationException if the
		/// list changes in the meantime.
		/// </summary>
		internal static IEnumerator<T> Create<T>(IEnumerator enumerator) { return CastEnumerator<T>(enumerator); }

		static IEnumerator<T> CastEnumerator<T>(IEnumerator enumerator)
		{
			while (enumerator.MoveNext())
				yield return (T)enumerator.Current;
		}

		/// <summary>
		/// Returns an IEnumerator that can iterate through a subset of the
		/// <see cref="DiskFileInfoCollection"/>.
		/// </summary>
		/// <param name="index">The zero-based starting index of the range.</param>
		/// <param name="count">The number of items in the range.</param>
		/// <returns>An enumerator that can iterate through a subset of the <see cref="DiskFileInfoCollection"/>.</returns>
		public IEnumerator GetEnumerator(int index, int count)
		{
			// ArrayList throws when index and count do not describe a range inside the list.
			return itemList.GetEnumerator(index, count);
		}

		/// <summary>
		/// Returns the data needed to serialize the current instance.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		/// <exception cref="ArgumentNullException"><paramref name="info"/> is <b>null</b>.</exception>
		[SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
		public void GetObjectData(System.Runtime.Serialization.SerializationInfo info,
								  System.Runtime.Serialization.StreamingContext context)
		{
			if (info == null)
				throw new ArgumentNullException("info");

			// Only the list is written; unfilteredCount is not part of the serialized data.
			info.AddValue("itemList", itemList);
		}

		/// <summary>
		/// Searches for the specified value and returns the zero-based index of
		/// the first occurrence within the <see cref="DiskFileInfoCollection"/>.
		/// </summary>
		/// <param name="item">The value to locate. The value can be <B>null</B>.</param>
		/// <returns>the zero-based index of the first occurrence of value within the <see cref="DiskFileInfoCollection"/>.</returns>
		public int IndexOf(DiskFileInfo item)
		{
			return itemList.IndexOf(item);
		}

		/// <summary>
		/// Inserts an element into the <see cref="DiskFileInfoCollection"/> at the specified index.
		/// </summary>
		/// <param name="index">The zero-based index at which value should be inserted.</param>
		/// <param name="item">The object to insert. The value can be <B>null</B>.</param>
		public void Insert(int index, DiskFileInfo item)
		{
			if (item == null)
				throw new ArgumentNullException("item");

			itemList.Insert(index, item);
		}

		/// <summary>
		/// Filters the file objects in the collection with the specified regular expression.
		/// </summary>
		/// <param name="regExp">The regular expression.</param>
		/// <returns>An array of strings, containing the matching file names. If no file matches the file names,
		/// the method returns the empty array.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="regExp"/> is <b>null</b>.</exception>
		public string[] Filter(Regex regExp)
		{
			if (regExp == null)
				throw new ArgumentNullException("regExp");

			ArrayList list = new ArrayList();
			int i;
			DiskFileInfo item;
			lock (itemList)
			{
				// Names are gathered under the same lock that Add, Remove and Sort take. The
				// result holds names, not full paths, and repeats a name once for each item that
				// carries it.
				for (i=0; i<itemList.Count; i++)
				{
					item = (DiskFileInfo)itemList[i];
					// Regex.Match succeeds on a match anywhere in the name unless the expression
					// is anchored.
					if (regExp.Match(item.Name).Success)
						list.Add(item.Name);
				}
			}

			return (string[])list.ToArray(typeof(string));
		}

        /// <summary>
        /// Filters the item objects in the collection with the specified file mask.
        /// </summary>
        /// <param name="searchPattern">The file mask.</param>
        /// <param name="caseSensitive">A <see cref="bool"/> value that specifies whether the specified mask is case-sensitive or not.</param>
        /// <returns>An array of strings, containing the matching file names.
        /// If no file matches the file name, the method returns the empty array.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="searchPattern"/> is <b>null</b>.</exception>
        /// <exception cref="ArgumentException"><paramref name="searchPattern"/> is empty.</exception>
		public string[] Filter(string searchPattern, bool caseSensitive)
		{
			if (searchPattern == null)
				throw new ArgumentNullException("searchPattern");

			if (searchPattern.Length == 0)
				throw new ArgumentException("Argument cannot be empty.", "searchPattern");

			// These characters are rejected before the mask is turned into a regular expression.
			if (searchPattern.IndexOfAny(FileSystemPath.invalidSearchPatternChars) >= 0)
				throw new ArgumentException("Illegal characters in mask.", "searchPattern");

			Regex re = FileSystemPath.MaskToRegex(searchPattern, caseSensitive);

			return Filter(re);
		}

        /// <summary>
        /// Filters the item objects in the collection with the specified file mask.
        /// </summary>
        /// <param name="searchPattern">The file mask.</param>
        /// <returns>An array of strings, containing the matching file names.
        /// If no file matches the file name, the method returns the empty array.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="searchPattern"/> is <b>null</b>.</exception>
        /// <exception cref="ArgumentException"><paramref name="searchPattern"/> is empty.</exception>
		public string[] Filter(string searchPattern)
		{
			// Masks are case-insensitive by default.
			return Filter(searchPattern, false);
		}

		/// <summary>
		/// Filters the <see cref="IFileInfo"/> objects in the collection with the specified files filter.
		/// </summary>
		/// <param name="searchConditions">The file filter, or <c>null</c> to match every item.</param>
		/// <returns>An array of objects, containing the matched items.</returns>
		public DiskFileInfo[] Filter(SearchCondition searchConditions)
		{
            List<DiskFileInfo> list = new List<DiskFileInfo>();
            foreach (DiskFileInfo item in itemList)
            {
            	// A null condition returns a copy of every item.
            	if (searchConditions == null || searchConditions.Matches(item))
            		list.Add(item);
            }

			return list.ToArray();
		}

		/// <summary>
		/// Removes the specified <see cref="DiskFileInfo"/> from the collection.
		/// </summary>
		/// <param name="item">
		/// A <see cref="DiskFileInfo"/> object that identifies the setting to remove.
		/// </param>
		/// <exception cref="ArgumentNullException"><paramref name="item"/> is <b>null</b>.</exception>
		/// <exception cref="ArgumentException">The specified setting doesn't exists in the collection.</exception>
		public void Remove(DiskFileInfo item)
		{
			lock (itemList)
			{
				if (item == null)
					throw new ArgumentNullException("item");

				// An absent item throws here, whereas the explicit ICollection Remove returns
				// false.
				if (!itemList.Contains(item))
					throw new ArgumentException("DiskFileInfoCollection does not contain the item.");

				itemList.Remove(item);
			}
		}

        /// <summary>
        /// Removes <see cref="DiskFileInfo"/> at a specified index from the collection.
        /// </summary>
        /// <param name="index">The zero-based index of the element to remove.</param>
		public void RemoveAt(int index)
		{
			lock (itemList)
			{
				if (index < 0 || index >= itemList.Count)
					throw new ArgumentOutOfRangeException("index", index, "Argument is out of range of valid values.");

				// Remove takes the same lock again. Monitor locks are re-entrant, so the nested
				// lock does not block.
				Remove((DiskFileInfo)itemList[index]);
			}
		}

		/// <summary>
		/// Gets the number of elements actually contained in the <see cref="DiskFileInfoCollection"/>.
		/// </summary>
		/// <returns>The number of elements contained in the <see cref="DiskFileInfoCollection"/>.</returns>
		public int Count
		{
			get { return itemList.Count; }
		}

        /// <summary>
        /// Gets the unfiltered count of elements.
        /// </summary>
		int IFileInfoCollection.UnfilteredCount
        {
            get { return unfilteredCount; }
        }

		/// <summary>
		/// Gets a value indicating whether access to the <see cref="DiskFileInfoCollection"/> is synchronized (thread safe).
		/// </summary>
		/// <returns>Returns <b>true</b> if access to the <see cref="DiskFileInfoCollection"/> is synchronized (thread safe), otherwise <b>false</b>.</returns>
		public bool IsSynchronized
		{
			get { return false; }
		}

		/// <summary>
		/// Gets or sets the element at the specified index.
		/// </summary>
		/// <value></value>
		public DiskFileInfo this[int index]
		{
			get { return (DiskFileInfo)itemList[index]; }
			set { itemList[index] = value; }
		}

		/// <summary>
		/// Gets an <see cref="Object"/> that can be used to synchronize access to the <see cref="DiskFileInfoCollection"/>.
		/// </summary>
		/// <value></value>
		public object SyncRoot
		{
			// Add, Remove and Sort lock on this object, so callers that lock SyncRoot exclude
			// those operations.
			get { return itemList; }
		}

		bool ICollection<DiskFileInfo>.IsReadOnly
		{
			get { return false; }
		}

		/// <summary>
		/// Sorts the elements of <see cref="DiskFileInfoCollection"/> by their names.
        /// Names are compared using <see cref="String.Compare(string, string)"/> method.
		/// </summary>
		public void Sort()
		{
            lock (itemList)
            {
                // cmp is static and created lazily under a per-instance lock. It holds no state,
                // so an extra instance created by two collections racing here does no harm.
                if (cmp == null)
                    cmp = new Cmp();

                itemList.Sort(cmp);
            }
		}

		/// <summary>
		/// Sorts the elements the <see cref="DiskFileInfoCollection"/> using the specified <see cref="System.Collections.IComparer"/> object.
		/// </summary>
		/// <param name="comparer">The <see cref="System.Collections.IComparer"/> implementation to use when comparing elements, or it can be <b>null</b> reference,
		/// which is to compare the names of the elements.</param>
		public void Sort(IComparer comparer)
		{
			if (comparer == null)
			{
				if (cmp == null)
					cmp = new Cmp();
				comparer = cmp;
			}
			
			// ArrayList.Sort is not stable, so items with equal names may change their relative
			// order.
			lock (itemList)
				itemList.Sort(comparer);
		}


		/// <summary>
		/// Sorts the elements in a range of elements in <see cref="DiskFileInfoCollection"/> using the specified <see cref="System.Collections.IComparer"/> object.
		/// </summary>
		/// <param name="index">The zero-based starting index of the range to sort.</param>
		/// <param name="count">The length of the range to sort.</param>
		/// <param name="comparer">The <see cref="System.Collections.IComparer"/> implementation to use when comparing elements, or it can be <B>null</B> reference,
		/// which is to compare the names of the elements.</param>
		public void Sort(int index, int count, IComparer comparer)
		{
			if (comparer == null)
			{
				if (cmp == null)
					cmp = new Cmp();
				comparer = cmp;
			}

			lock (itemList)
				itemList.Sort(index, count, comparer);
		}

		internal class Cmp : IComparer
		{
			public int Compare(object x, object y)
			{
				// String.Compare uses the current culture and is case-sensitive, so the order can
				// differ between threads with different cultures. Null names sort first.
				return string.Compare(((IFileInfo)x).Name, ((IFileInfo)y).Name);
			}
		}
		private static Cmp cmp;

		/// <summary>The name the FTP client uses for <see cref="Cmp"/>.</summary>
		internal class FileInfoComparer : Cmp
		{
		}

	}
}

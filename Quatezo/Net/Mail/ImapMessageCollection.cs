using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Quatezo.Net.Mail
{
	/// <summary>
	/// ImapMessageCollection.
	/// </summary>
	[Serializable]
	public sealed class ImapMessageCollection : IList<ImapMessage>, ISerializable
	{
		/// <summary>
		/// Maps each non-null unique ID to its message. It must hold exactly the messages in _list
		/// that have a unique ID, so every add, replace and remove keeps the two in step.
		/// </summary>
		private readonly Hashtable _uniqueIdTable;
		/// <summary>
		/// Maps each non-zero sequence number to its message. Zero means the message has no
		/// sequence number, so zero is never indexed.
		/// </summary>
		private readonly Hashtable _sequenceNumberTable;
		/// <summary>
		/// Holds the messages in their order. It is also the lock object and the SyncRoot, so
		/// outside callers can lock on the same object.
		/// </summary>
		private readonly ArrayList _list;
		private ImapMessageComparer _comparer;

		/// <summary>
		/// Default constructor.
		/// </summary>
		public ImapMessageCollection() : this(new ArrayList(), new Hashtable(), new Hashtable())
		{
		}

		private ImapMessageCollection(ArrayList list, Hashtable uniqueIdTable, Hashtable sequenceNumberTable)
		{
			_uniqueIdTable = uniqueIdTable;
			_sequenceNumberTable = sequenceNumberTable;
			_list = list;
		}

		/// <summary>
		/// Only the list is serialized. Both lookup tables are rebuilt from it on load.
		/// </summary>
		private ImapMessageCollection(SerializationInfo info, StreamingContext context)
		{
			_uniqueIdTable = new Hashtable();
			_sequenceNumberTable = new Hashtable();
			_list = (ArrayList) info.GetValue("list", typeof(ArrayList));
			RebuildIndexes();
		}

		/// <summary>
		/// When two messages share an ID or sequence number, the first one in list order keeps the
		/// table entry and the later ones are left out of the lookup. This step never throws.
		/// </summary>
		private void RebuildIndexes()
		{
			for (var i = 0; i < _list.Count; i++)
			{
				var info = (ImapMessage) _list[i];
				if (info.UniqueId != null && !_uniqueIdTable.Contains(info.UniqueId))
					_uniqueIdTable.Add(info.UniqueId, info);
				if (info.SequenceNumber != 0 && !_sequenceNumberTable.Contains(info.SequenceNumber))
					_sequenceNumberTable.Add(info.SequenceNumber, info);
			}
		}

		[SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("list", _list);
		}

		/// <summary>
		/// Clones this instance.
		/// </summary>
		/// <returns>Returns clone of this instance.</returns>
		public ImapMessageCollection Clone()
		{
			// The list and tables are shallow copies, so the clone shares the same message objects
			// with this collection.
			return new ImapMessageCollection((ArrayList) _list.Clone(),
				(Hashtable) _uniqueIdTable.Clone(),
				(Hashtable) _sequenceNumberTable.Clone());
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return _list.GetEnumerator();
		}

		/// <summary>
		/// Returns enumerator for a given range of message IDs in the collection.
		/// </summary>
		/// <param name="index">The zero-based index in the collection at which the range starts.</param>
		/// <param name="count">The number of elements in the range.</param>
		/// <returns>Returns enumerator for a given range of message IDs in the collection.</returns>
		public IEnumerator GetEnumerator(int index, int count)
		{
			return _list.GetEnumerator(index, count);
		}

		/// <summary>
		/// Returns enumerator for all the message IDs in the collection.
		/// </summary>
		/// <returns>Returns enumerator for all the message IDs in the collection.</returns>
		public IEnumerator<ImapMessage> GetEnumerator()
		{
			// Wraps the non-generic list enumerator. Changing the collection while enumerating
			// therefore fails the same way ArrayList enumeration does.
			return global::EnumerableHelper.As<ImapMessage>(((IEnumerable) this).GetEnumerator());
		}

		/// <summary>
		/// Gets an object that can be used to synchronize access to the collection.
		/// </summary>
		public object SyncRoot
		{
			get { return _list; }
		}

		/// <summary>
		/// Both duplicate checks run before any table or list is changed. The unique ID is added
		/// to its table only after the sequence-number check passes.
		/// </summary>
		private void InsertItem(int index, ImapMessage item)
		{
			lock (_list)
			{
				if (item == null)
					throw new ArgumentNullException("item");

				if (item.UniqueId != null)
				{
					if (_uniqueIdTable.Contains(item.UniqueId))
						throw new ArgumentException(
							string.Format(CultureInfo.InvariantCulture,
								"ImapMessageCollection already contains message with unique ID '{0}'.", item.UniqueId),
							"item");
				}

				if (item.SequenceNumber != 0)
				{
					if (_sequenceNumberTable.Contains(item.SequenceNumber))
						throw new ArgumentException(
							string.Format(CultureInfo.InvariantCulture,
								"ImapMessageCollection already contains message with sequence number '{0}'.",
								item.SequenceNumber), "item");
					_sequenceNumberTable.Add(item.SequenceNumber, item);
				}

				if (item.UniqueId != null)
					_uniqueIdTable.Add(item.UniqueId, item);

				// A negative index means append. Add relies on this by passing -1.
				if (index >= 0)
					_list.Insert(index, item);
				else
					_list.Add(item);
			}
		}

		/// <summary>
		/// Inserts an element into the <see cref="ImapMessageCollection"/> at the specified index.
		/// </summary>
		/// <param name="index">The zero-based index at which item should be inserted.</param>
		/// <param name="item">The item to be inserted.</param>
		public void Insert(int index, ImapMessage item)
		{
			InsertItem(index, item);
		}

		/// <summary>
		/// Adds an item to the <see cref="ImapMessageCollection"/>.
		/// </summary>
		/// <param name="item">The item to be added.</param>
		public void Add(ImapMessage item)
		{
			InsertItem(-1, item);
		}

		/// <summary>
		/// The bit tested here must match the unique-ID part flag the callers pass. Without it the
		/// method returns null and removes nothing.
		/// </summary>
		internal ImapMessageIdSet RemoveMessagesWithoutUniqueId(int parts)
		{
			if ((parts & 2) != 2)
				return null;

			var set = new ImapMessageIdSet();
			for (var i = 0; i < _list.Count; i++)
			{
				var info = (ImapMessage) _list[i];
				if (info.UniqueId == null)
				{
					_list.RemoveAt(i);
					_sequenceNumberTable.Remove(info.SequenceNumber);
					// The index steps back after each removal so the element that moves into slot
					// i is checked too.
					i--;

					set.Add(info.SequenceNumber);
				}
			}

			// Returns null rather than an empty set, so callers must check for null.
			if (set.Count > 0)
				return set;

			return null;
		}

		/// <summary>
		/// Runs without the lock, and the first call for a sequence number creates the message. A
		/// parts value of 268435456 or more stops parsing, and the message is then created with no
		/// envelope parts.
		/// </summary>
		internal void SetMessageData(int sequenceNumber, string key, object value, int parts)
		{
			var parse = parts < 268435456;

			var info = Find(sequenceNumber);
			if (info == null)
			{
				if (parse)
					info = new ImapMessage(sequenceNumber, (EnvelopeParts) parts);
				else
					info = new ImapMessage(sequenceNumber, 0);

				_list.Add(info);
				_sequenceNumberTable.Add(sequenceNumber, info);
			}

			if (key == null)
				return;

			if (key == "UID")
			{
				var uniqueId = (string) value;
				// A unique ID that is already indexed keeps its first message, so later ones are
				// not findable by that ID.
				if (!_uniqueIdTable.Contains(uniqueId))
					_uniqueIdTable.Add(uniqueId, info);
			}
			info.SetFetchItem(key, value, parse);
		}

		bool ICollection<ImapMessage>.Remove(ImapMessage item)
		{
			lock (_list)
			{
				if (item == null)
					throw new ArgumentNullException("item");
				if (!_list.Contains(item))
					return false;

				_list.Remove(item);

				if (item.UniqueId != null)
					_uniqueIdTable.Remove(item.UniqueId);
				if (item.SequenceNumber != 0)
					_sequenceNumberTable.Remove(item.SequenceNumber);
                return true;
			}
		}

		/// <summary>
		/// Removes item from the collection.
		/// </summary>
		/// <param name="item">Item to remove.</param>
		public void Remove(ImapMessage item)
		{
			// The public overload turns the false result of the interface method into an
			// exception.
			if (!((ICollection<ImapMessage>) this).Remove(item))
				throw new ArgumentException("MailboxCollection does not contain the message.", "item");
		}

		/// <summary>
		/// Removes item with the specified unique ID from the collection.
		/// </summary>
		/// <param name="uniqueId">Unique ID.</param>
		public void Remove(string uniqueId)
		{
			lock (_list)
			{
				// A missing ID gives null from Hashtable, which leads to the ArgumentException
				// below. Passing null as the ID makes Hashtable throw instead.
				var message = (ImapMessage) _uniqueIdTable[uniqueId];
				if (message == null)
					throw new ArgumentException("MailboxCollection does not contain the message.", "item");
				// Lock is re-entered here. This is allowed because C# locks are re-entrant on the
				// same thread.
				Remove(message);
			}
		}

		/// <summary>
		/// Removes item with the specified sequence number from the collection.
		/// </summary>
		/// <param name="sequenceNumber">Sequence number.</param>
		public void Remove(int sequenceNumber)
		{
			lock (_list)
			{
				var message = (ImapMessage) _sequenceNumberTable[sequenceNumber];
				if (message == null)
					throw new ArgumentException("MailboxCollection does not contain the message.", "item");
				Remove(message);
			}
		}

		/// <summary>
		/// Removes the item at the specified index.
		/// </summary>
		/// <param name="index">The zero-based index of the item to remove.</param>
		public void RemoveAt(int index)
		{
			lock (_list)
			{
				if (index < 0 || index >= _list.Count)
					throw new ArgumentOutOfRangeException("index", index, "Index is out of the bounds of an array.");

				var message = (ImapMessage) _list[index];
				_list.RemoveAt(index);

				if (message.UniqueId != null)
					_uniqueIdTable.Remove(message.UniqueId);
				if (message.SequenceNumber != 0)
					_sequenceNumberTable.Remove(message.SequenceNumber);
			}
		}

		/// <summary>
		/// Gets number of items in the collection.
		/// </summary>
		public int Count
		{
			get { return _list.Count; }
		}

		/// <summary>
		/// Gets or sets item at the specified index.
		/// </summary>
		public ImapMessage this[int index]
		{
			get { return (ImapMessage) _list[index]; }
			set
			{
				lock (_list)
				{
					// Replacing a message with itself, or with one that has the same IDs, passes
					// the checks. Both checks run before any table is changed.
					var message = (ImapMessage) _list[index];

					if (value.UniqueId != null)
					{
						var uidMessage = (ImapMessage) _uniqueIdTable[value.UniqueId];
						if (uidMessage != null && uidMessage != message)
							throw new ArgumentException(
								string.Format(CultureInfo.InvariantCulture,
									"ImapMessageCollection already contains message with unique ID '{0}'.",
									value.UniqueId), "item");
					}

					if (value.SequenceNumber != 0)
					{
						var sequenceMessage = (ImapMessage) _sequenceNumberTable[value.SequenceNumber];
						if (sequenceMessage != null && sequenceMessage != message)
							throw new ArgumentException(
								string.Format(CultureInfo.InvariantCulture,
									"ImapMessageCollection already contains message with sequence number '{0}'.",
									value.SequenceNumber), "item");
					}

					// The old message's entries are removed before the new ones are added, so
					// Hashtable.Add cannot hit a duplicate key when the IDs are reused.
					if (message.UniqueId != null)
						_uniqueIdTable.Remove(message.UniqueId);
					if (message.SequenceNumber != 0)
						_sequenceNumberTable.Remove(message.SequenceNumber);

					_list[index] = value;

					if (value.UniqueId != null)
						_uniqueIdTable.Add(value.UniqueId, value);
					if (value.SequenceNumber != 0)
						_sequenceNumberTable.Add(value.SequenceNumber, value);
				}
			}
		}

		/// <summary>
		/// Finds message with a specified unique ID in the collection.
		/// </summary>
		/// <param name="uniqueId">Unique ID.</param>
		/// <returns>Message info or null if not found.</returns>
		public ImapMessage Find(string uniqueId)
		{
			return (ImapMessage) _uniqueIdTable[uniqueId];
		}

		/// <summary>
		/// Finds message with the specified sequence number in the collection.
		/// </summary>
		/// <param name="sequenceNumber">Sequence number.</param>
		/// <returns>Message info or null if not found.</returns>
		public ImapMessage Find(int sequenceNumber)
		{
			return (ImapMessage) _sequenceNumberTable[sequenceNumber];
		}

		/// <summary>
		/// Creates message with unique IDs set from all items in this collection.
		/// </summary>
		/// <returns>Message ID set.</returns>
		/// <exception cref="InvalidOperationException">Is riased when this collection doesn't contain any message with valid unique ID.</exception>
		public ImapMessageIdSet ToUniqueIdMessageSet()
		{
			return CreateMessageIdSet(false);
		}

		/// <summary>
		/// Creates message with sequence numbers set from all items in this collection.
		/// </summary>
		/// <returns>Message ID set.</returns>
		/// <exception cref="InvalidOperationException">Is riased when this collection doesn't contain any message with valid sequence number.</exception>
		public ImapMessageIdSet ToSequenceNumberMessageSet()
		{
			return CreateMessageIdSet(true);
		}

		private ImapMessageIdSet CreateMessageIdSet(bool useSequenceNumbers)
		{
			// An empty collection returns an empty set. A non-empty collection with no usable IDs
			// throws instead.
			if (_list.Count == 0)
				return new ImapMessageIdSet();

			var list = new ArrayList();

			foreach (ImapMessage info in _list)
			{
				if (useSequenceNumbers)
				{
					if (info.SequenceNumber != 0)
						list.Add(info.SequenceNumber);
				}
				else
				{
					if (info.UniqueId != null)
						list.Add(info.UniqueId);
				}
			}

			ImapMessageIdSet set;
			if (useSequenceNumbers)
				set = new ImapMessageIdSet((int[]) list.ToArray(typeof (int)));
			else
				set = new ImapMessageIdSet((string[]) list.ToArray(typeof (string)));

			if (set.Count == 0)
			{
				if (useSequenceNumbers)
					throw new InvalidOperationException("No message info with sequence number found in the collection.");
				throw new InvalidOperationException("No message info with unique IDs found in the collection.");
			}

			return set;
		}

		/// <summary>
		/// Clears a lookup table when that part is not kept. The Find overload that uses that table
		/// then returns null for every message.
		/// </summary>
		internal void RetainParts(EnvelopeParts parts)
		{
			foreach (ImapMessage info in _list)
				info.RetainParts(parts);

			if ((parts & EnvelopeParts.UniqueId) != EnvelopeParts.UniqueId)
				_uniqueIdTable.Clear();
			if ((parts & EnvelopeParts.SequenceNumber) != EnvelopeParts.SequenceNumber)
				_sequenceNumberTable.Clear();
		}

		/// <summary>
		/// Sorts the elements in the entire collection using the default comparer.
		/// </summary>
		public void Sort()
		{
			lock (_list)
			{
				// The default comparer is created on first use and kept for later sorts.
				if (_comparer == null)
					_comparer = new ImapMessageComparer();
				_list.Sort(_comparer);
			}
		}

		/// <summary>
		/// Sorts the elements in the entire collection using the specified comparer.
		/// </summary>
		/// <param name="comparer">Comparer to use. Specify null to use default 
		/// micro comparer.</param>
		public void Sort(IComparer comparer)
		{
			if (comparer == null)
			{
				if (_comparer == null)
					_comparer = new ImapMessageComparer();
				comparer = _comparer;
			}

			lock (_list)
				_list.Sort(comparer);
		}

		/// <summary>
		/// Sorts the elements in a range of elements in the entire collection using the specified comparer.
		/// </summary>
		/// <param name="index">The zero-based starting index of the range to sort.</param>
		/// <param name="count">The length of the range to sort.</param>
		/// <param name="comparer">The System.Collections.IComparer implementation to use when comparing elements. Specify null to use default micro comparer.</param>
		public void Sort(int index, int count, IComparer comparer)
		{
			if (comparer == null)
			{
				if (_comparer == null)
					_comparer = new ImapMessageComparer();
				comparer = _comparer;
			}

			lock (_list)
				_list.Sort(index, count, comparer);
		}

		bool ICollection<ImapMessage>.IsReadOnly
		{
			get { return false; }
		}

		/// <summary>
		/// Clears the collection.
		/// </summary>
		public void Clear()
		{
			lock (_list)
			{
				_list.Clear();
				_uniqueIdTable.Clear();
				_sequenceNumberTable.Clear();
			}
		}

		/// <summary>
		/// Copies the entire collection to a compatible one-dimensional array,
		/// starting at the specified index of the target array.
		/// </summary>
		/// <param name="array">The one-dimensional array that is the destination of the
		/// elements copied from the collection.</param>
		/// <param name="arrayIndex">The zero-based index in array at which copying begins.</param>
		/// <exception cref="ArgumentException"><b>array</b> is multidimensional.-or-
		/// The number of elements in the source collection is greater than the available
		/// space from arrayIndex to the end of the destination array.-or-
		/// The type of the source items cannot be cast automatically to the type of the
		/// destination array.</exception>
		public void CopyTo(ImapMessage[] array, int arrayIndex)
		{
			lock (_list)
				_list.CopyTo(array, arrayIndex);
		}

		/// <summary>
		/// Gets index of the specified item. Returns -1 if the specified item doesn't exist in this collection.
		/// </summary>
		/// <param name="item">Item to search.</param>
		/// <returns>Item index.</returns>
		public int IndexOf(ImapMessage item)
		{
			lock (_list)
				return _list.IndexOf(item);
		}

		/// <summary>
		/// Gets if the collection contains the specified item.
		/// </summary>
		/// <param name="item">Item to check.</param>
		/// <returns>Returns true if the collection contains the specified item.</returns>
		public bool Contains(ImapMessage item)
		{
			lock (_list)
				return _list.Contains(item);
		}
	}
}

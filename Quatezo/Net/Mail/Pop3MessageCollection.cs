/*
 * Keeps an ordered list of Pop3Message objects plus two hash lookups, one keyed by unique ID and
 * one by sequence number, and every mutating member updates the list and both lookups together. A
 * null unique ID or a sequence number of 0 leaves the message out of that lookup, so such values
 * can repeat freely. Mutations, sorting, copying and searches lock the inner list, which is also
 * what SyncRoot returns, while the indexer getter, Count, Find and the enumerators read without
 * it. Only the list is serialized; the lookups are rebuilt on load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Threading;

namespace Quatezo.Net.Mail
{
    [Serializable]
    public sealed class Pop3MessageCollection : IList<Pop3Message>, ISerializable
    {
        /// <summary>
        /// Maps a unique ID string to the message indexed for it; only messages whose UniqueId is
        /// not null get a key.
        /// </summary>
        private readonly Hashtable uniqueIdIndex;
        /// <summary>
        /// Maps a sequence number to its message; 0 is never used as a key.
        /// </summary>
        private readonly Hashtable sequenceNumberIndex;
        /// <summary>
        /// Holds the messages in their current order and also serves as the lock object for every
        /// synchronized member.
        /// </summary>
        private readonly ArrayList list;
        /// <summary>
        /// Created on first use by a Sort overload; Clone and deserialization do not carry it over,
        /// so it is created again when needed.
        /// </summary>
        private Pop3MessageComparer defaultComparer;

        public Pop3MessageCollection() : this(new ArrayList(), new Hashtable(), new Hashtable())
        {
        }

        private Pop3MessageCollection(ArrayList list, Hashtable uniqueIdIndex, Hashtable sequenceNumberIndex)
        {
            this.uniqueIdIndex = uniqueIdIndex;
            this.sequenceNumberIndex = sequenceNumberIndex;
            this.list = list;
        }

        /// <summary>
        /// Restores only the list written by GetObjectData, then fills the two fresh lookups from
        /// it, which is why they must exist before RebuildIndexes runs.
        /// </summary>
        private Pop3MessageCollection(SerializationInfo info, StreamingContext context)
        {
            uniqueIdIndex = new Hashtable();
            sequenceNumberIndex = new Hashtable();
            list = (ArrayList) info.GetValue("list", typeof (ArrayList));
            RebuildIndexes();
        }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("list", list);
        }

        /// <summary>
        /// Walks the list in order and indexes each message under its unique ID and sequence
        /// number; when two messages share a key, the first keeps it and the later one is left out
        /// of that lookup without error.
        /// </summary>
        private void RebuildIndexes()
        {
            for (int a = 0; a < list.Count; a++)
            {
                Pop3Message b = (Pop3Message) list[a];
                if ((b.UniqueId != null) && (!uniqueIdIndex.Contains(b.UniqueId)))
                {
                    uniqueIdIndex.Add(b.UniqueId, b);
                }
                if ((b.SequenceNumber != 0) && (!sequenceNumberIndex.Contains(b.SequenceNumber)))
                {
                    sequenceNumberIndex.Add(b.SequenceNumber, b);
                }
            }
        }

        /// <summary>
        /// ArrayList.Clone and Hashtable.Clone copy the containers but not the elements, so the
        /// clone has its own list and lookups that refer to the same Pop3Message instances, and
        /// later adds or removals on one collection do not affect the other.
        /// </summary>
        public Pop3MessageCollection Clone()
        {
            return new Pop3MessageCollection((ArrayList) list.Clone(), (Hashtable) uniqueIdIndex.Clone(), (Hashtable) sequenceNumberIndex.Clone());
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return list.GetEnumerator();
        }

        /// <summary>
        /// Enumerates count items starting at index through the list's range enumerator; like the
        /// other enumerators it takes no lock.
        /// </summary>
        public IEnumerator GetEnumerator(int index, int count)
        {
            return list.GetEnumerator(index, count);
        }

        /// <summary>
        /// Wraps the non-generic list enumerator through EnumerableHelper.As so callers get it
        /// typed as Pop3Message.
        /// </summary>
        public IEnumerator<Pop3Message> GetEnumerator()
        {
            return global::EnumerableHelper.As<Pop3Message>(((IEnumerable)this).GetEnumerator());
        }

        /// <summary>
        /// External code that locks this object is excluded from every member that locks the list.
        /// </summary>
        public object SyncRoot
        {
            get
            {
                return list;
            }
        }

        /// <summary>
        /// Unlike Add, reports duplicates as a Pop3Exception with status InvalidResponse whose Data
        /// carries an errorCode and the offending uniqueId and sequenceNumber. When
        /// ignoreDuplicateUniqueId is true, a message whose unique ID is already indexed is still
        /// appended to the list but stays out of the unique-ID lookup, so Find by that ID keeps
        /// returning the earlier message.
        /// </summary>
        internal void AddMessage(Pop3Message message, bool ignoreDuplicateUniqueId)
        {
            ArrayList obj;
            Monitor.Enter(obj = list);
            try
            {
                if (message.UniqueId != null)
                {
                    if (uniqueIdIndex.Contains(message.UniqueId))
                    {
                        if (!ignoreDuplicateUniqueId)
                        {
                            Exception ex = new Pop3Exception(string.Format(CultureInfo.InvariantCulture, "POP3 message list contains more than one message with an identical unique ID '{0}'.", new object[] { message.UniqueId }), MailClientExceptionStatus.InvalidResponse);
                            ex.Data.Add("errorCode", 0x753b);
                            ex.Data.Add("uniqueId", message.UniqueId);
                            ex.Data.Add("sequenceNumber", message.SequenceNumber);
                            throw ex;
                        }
                    }
                }
                // A duplicate sequence number always throws, before the unique ID is indexed.
                if (message.SequenceNumber != 0)
                {
                    if (sequenceNumberIndex.Contains(message.SequenceNumber))
                    {
                        Exception ex = new Pop3Exception(string.Format(CultureInfo.InvariantCulture, "POP3 message list contains more than one message with an identical sequence number '{0}'.", new object[] { message.SequenceNumber }), MailClientExceptionStatus.InvalidResponse);
                        ex.Data.Add("errorCode", 0x753a);
                        ex.Data.Add("uniqueId", message.UniqueId);
                        ex.Data.Add("sequenceNumber", message.SequenceNumber);
                        throw ex;
                    }
                    sequenceNumberIndex.Add(message.SequenceNumber, message);
                }
                // Checked again because with ignoreDuplicateUniqueId the key may already exist,
                // and Hashtable.Add throws on a duplicate key.
                if (message.UniqueId != null && !uniqueIdIndex.Contains(message.UniqueId))
                {
                    uniqueIdIndex.Add(message.UniqueId, message);
                }
                // Always appended at the end; this method has no positional form.
                list.Add(message);
            }
            finally
            {
                Monitor.Exit(obj);
            }
        }

        /// <summary>
        /// Backs both Insert and Add; a negative index means append, which is why Add passes -1.
        /// Duplicates are reported as ArgumentException naming the parameter item, and both
        /// duplicate checks run before either lookup changes.
        /// </summary>
        private void InsertItem(int index, Pop3Message message)
        {
            ArrayList obj;
            Monitor.Enter(obj = list);
            try
            {
                if (message == null)
                {
                    throw new ArgumentNullException("item");
                }
                if (message.UniqueId != null)
                {
                    if (uniqueIdIndex.Contains(message.UniqueId))
                    {
                        throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Pop3MessageCollection already contains message with unique ID '{0}'.", new object[] { message.UniqueId }), "item");
                    }
                }
                // As in AddMessage, the unique ID is indexed only after the sequence number is
                // accepted.
                if (message.SequenceNumber != 0)
                {
                    if (sequenceNumberIndex.Contains(message.SequenceNumber))
                    {
                        throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Pop3MessageCollection already contains message with sequence number '{0}'.", new object[] { message.SequenceNumber }), "item");
                    }
                    sequenceNumberIndex.Add(message.SequenceNumber, message);
                }
                if (message.UniqueId != null)
                {
                    uniqueIdIndex.Add(message.UniqueId, message);
                }
                // So Insert(-1, item) from the public API appends rather than failing.
                if (index >= 0)
                {
                    list.Insert(index, message);
                }
                else
                {
                    list.Add(message);
                }
            }
            finally
            {
                Monitor.Exit(obj);
            }
        }

        public void Insert(int index, Pop3Message item)
        {
            InsertItem(index, item);
        }

        public void Add(Pop3Message item)
        {
            InsertItem(-1, item);
        }

        /// <summary>
        /// Returns false for a message not in the list and throws only for null. Pop3Message does
        /// not override Equals, so the list matches by reference and an equal-looking but distinct
        /// message is not found.
        /// </summary>
        bool ICollection<Pop3Message>.Remove(Pop3Message item)
        {
            bool flag;
            ArrayList obj;
            Monitor.Enter(obj = list);
            try
            {
                if (item == null)
                {
                    throw new ArgumentNullException("item");
                }
                if (!list.Contains(item))
                {
                    return false;
                }
                list.Remove(item);
                if (item.UniqueId != null)
                {
                    uniqueIdIndex.Remove(item.UniqueId);
                }
                if (item.SequenceNumber != 0)
                {
                    sequenceNumberIndex.Remove(item.SequenceNumber);
                }
                flag = true;
            }
            finally
            {
                Monitor.Exit(obj);
            }
            return flag;
        }

        /// <summary>
        /// Turns the false result of the interface method into an ArgumentException.
        /// </summary>
        public void Remove(Pop3Message item)
        {
            if (!((ICollection<Pop3Message>)this).Remove(item))
            {
                throw new ArgumentException("Pop3MessageCollection does not contain the message.", "item");
            }
        }

        /// <summary>
        /// The lookup and the removal happen under one lock; Monitor is reentrant, so the nested
        /// Remove(item) takes the same lock again on this thread without blocking.
        /// </summary>
        public void Remove(string uniqueId)
        {
            ArrayList obj;
            Monitor.Enter(obj = list);
            try
            {
                Pop3Message item = (Pop3Message)uniqueIdIndex[uniqueId];
                if (item == null)
                {
                    throw new ArgumentException("Pop3MessageCollection does not contain the message.", "item");
                }
                Remove(item);
            }
            finally
            {
                Monitor.Exit(obj);
            }
        }

        /// <summary>
        /// Removes by sequence number, not by list position, which is what RemoveAt is for.
        /// Example: with messages numbered 1, 2 and 3, after removing number 1, Remove(2) still
        /// finds message 2 although it now sits at index 0.
        /// </summary>
        public void Remove(int sequenceNumber)
        {
            ArrayList obj;
            Monitor.Enter(obj = list);
            try
            {
                Pop3Message item = (Pop3Message)sequenceNumberIndex[sequenceNumber];
                if (item == null)
                {
                    throw new ArgumentException("Pop3MessageCollection does not contain the message.", "item");
                }
                Remove(item);
            }
            finally
            {
                Monitor.Exit(obj);
            }
        }

        /// <summary>
        /// Checks bounds itself so an invalid position throws ArgumentOutOfRangeException before
        /// either lookup is touched.
        /// </summary>
        public void RemoveAt(int index)
        {
            ArrayList obj;
            Monitor.Enter(obj = list);
            try
            {
                if ((index < 0) || (index >= list.Count))
                {
                    throw new ArgumentOutOfRangeException("index", index, "Index is out of the bounds of an array.");
                }
                Pop3Message message = (Pop3Message)list[index];
                list.RemoveAt(index);
                if (message.UniqueId != null)
                {
                    uniqueIdIndex.Remove(message.UniqueId);
                }
                if (message.SequenceNumber != 0)
                {
                    sequenceNumberIndex.Remove(message.SequenceNumber);
                }
            }
            finally
            {
                Monitor.Exit(obj);
            }
        }

        public int Count
        {
            get
            {
                return list.Count;
            }
        }

        /// <summary>
        /// Reads take no lock and rely on the list's own bounds check.
        /// </summary>
        public Pop3Message this[int index]
        {
            get
            {
                return (Pop3Message) list[index];
            }
            set
            {
                ArrayList obj;
                Monitor.Enter(obj = list);
                try
                {
                    // The message being replaced; its own keys do not count as collisions, so the
                    // new value may reuse the old sequence number or unique ID.
                    Pop3Message message = (Pop3Message)list[index];
                    if (value.UniqueId != null)
                    {
                        Pop3Message message2 = (Pop3Message)uniqueIdIndex[value.UniqueId];
                        // Example: if index 0 holds message A with sequence number 3, setting it
                        // to B with number 3 passes because the lookup returns A itself, but B
                        // with number 5 fails when another message is already indexed under 5.
                        if ((message2 != null) && (!ReferenceEquals(message2, message)))
                        {
                            throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Pop3MessageCollection already contains message with unique ID '{0}'.", new object[] { value.UniqueId }), "item");
                        }
                    }
                    if (value.SequenceNumber != 0)
                    {
                        Pop3Message message3 = (Pop3Message)sequenceNumberIndex[value.SequenceNumber];
                        if ((message3 != null) && (!ReferenceEquals(message3, message)))
                        {
                            throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Pop3MessageCollection already contains message with sequence number '{0}'.", new object[] { value.SequenceNumber }), "item");
                        }
                    }
                    // Both collision checks have passed by now, so a rejected value leaves the
                    // list and lookups untouched; only here are the old keys dropped before the
                    // new ones are added.
                    if (message.UniqueId != null)
                    {
                        uniqueIdIndex.Remove(message.UniqueId);
                    }
                    if (message.SequenceNumber != 0)
                    {
                        sequenceNumberIndex.Remove(message.SequenceNumber);
                    }
                    list[index] = value;
                    if (value.UniqueId != null)
                    {
                        uniqueIdIndex.Add(value.UniqueId, value);
                    }
                    if (value.SequenceNumber != 0)
                    {
                        sequenceNumberIndex.Add(value.SequenceNumber, value);
                    }
                }
                finally
                {
                    Monitor.Exit(obj);
                }
            }
        }

        /// <summary>
        /// Reads the lookup without the lock and returns null when no message is indexed under the
        /// ID.
        /// </summary>
        public Pop3Message Find(string uniqueId)
        {
            return (Pop3Message)uniqueIdIndex[uniqueId];
        }

        /// <summary>
        /// Returns null for a number that is not indexed, which always includes 0.
        /// </summary>
        public Pop3Message Find(int sequenceNumber)
        {
            return (Pop3Message)sequenceNumberIndex[sequenceNumber];
        }

        /// <summary>
        /// Sorting only reorders the list; the lookups map keys to message objects rather than
        /// positions, so they stay valid without a rebuild.
        /// </summary>
        public void Sort()
        {
            ArrayList obj;
            Monitor.Enter(obj = list);
            try
            {
                if (defaultComparer == null)
                {
                    defaultComparer = new Pop3MessageComparer();
                }
                list.Sort(defaultComparer);
            }
            finally
            {
                Monitor.Exit(obj);
            }
        }

        /// <summary>
        /// A null comparer falls back to the same lazily created default comparer that Sort() uses.
        /// </summary>
        public void Sort(IComparer comparer)
        {
            if (comparer == null)
            {
                if (defaultComparer == null)
                {
                    defaultComparer = new Pop3MessageComparer();
                }
                comparer = defaultComparer;
            }
            ArrayList obj;
            Monitor.Enter(obj = list);
            try
            {
                list.Sort(comparer);
            }
            finally
            {
                Monitor.Exit(obj);
            }
        }

        /// <summary>
        /// Sorts only the count items starting at index, with the same fallback for a null
        /// comparer.
        /// </summary>
        public void Sort(int index, int count, IComparer comparer)
        {
            if (comparer == null)
            {
                if (defaultComparer == null)
                {
                    defaultComparer = new Pop3MessageComparer();
                }
                comparer = defaultComparer;
            }
            ArrayList obj;
            Monitor.Enter(obj = list);
            try
            {
                list.Sort(index, count, comparer);
            }
            finally
            {
                Monitor.Exit(obj);
            }
        }

        bool ICollection<Pop3Message>.IsReadOnly
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Empties the list and both lookups under one lock, so no member that takes the lock sees
        /// them out of step.
        /// </summary>
        public void Clear()
        {
            ArrayList obj;
            Monitor.Enter(obj = list);
            try
            {
                list.Clear();
                uniqueIdIndex.Clear();
                sequenceNumberIndex.Clear();
            }
            finally
            {
                Monitor.Exit(obj);
            }
        }

        /// <summary>
        /// Copies in list order, starting at arrayIndex in the target array, which must have room
        /// for every message.
        /// </summary>
        public void CopyTo(Pop3Message[] array, int arrayIndex)
        {
            ArrayList obj;
            Monitor.Enter(obj = list);
            try
            {
                list.CopyTo(array, arrayIndex);
            }
            finally
            {
                Monitor.Exit(obj);
            }
        }

        /// <summary>
        /// Searches by reference, since Pop3Message does not override Equals; returns -1 when the
        /// message is absent.
        /// </summary>
        public int IndexOf(Pop3Message item)
        {
            int num;
            ArrayList obj;
            Monitor.Enter(obj = list);
            try
            {
                num = list.IndexOf(item);
            }
            finally
            {
                Monitor.Exit(obj);
            }
            return num;
        }

        public bool Contains(Pop3Message item)
        {
            bool flag;
            ArrayList obj;
            Monitor.Enter(obj = list);
            try
            {
                flag = list.Contains(item);
            }
            finally
            {
                Monitor.Exit(obj);
            }
            return flag;
        }
    }
}

using System;
using System.Collections;
using System.Text;

namespace Quatezo.Net.Mail
{
	/// <summary>
	/// A set of message sequence numbers or of unique IDs, written as an IMAP sequence set.
	/// </summary>
	[Serializable]
	public class ImapMessageIdSet
	{
		private readonly ArrayList ids = new ArrayList();
		private readonly bool useUniqueId;

		/// <summary>
		/// An empty set of sequence numbers.
		/// </summary>
		public ImapMessageIdSet()
		{
		}

		public ImapMessageIdSet(params int[] sequenceNumbers)
		{
			if (sequenceNumbers == null) throw new ArgumentNullException("sequenceNumbers");
			foreach (int number in sequenceNumbers) Add(number);
		}

		public ImapMessageIdSet(params string[] uniqueIds)
		{
			if (uniqueIds == null) throw new ArgumentNullException("uniqueIds");
			useUniqueId = true;
			foreach (string uniqueId in uniqueIds)
			{
				uint id = uniqueId == null ? 0 : ImapUtils.ParseUInt(uniqueId, 0);
				if (id == 0) throw new ArgumentException(ImapStrings.InvalidUniqueId, "uniqueIds");
				AddId(id);
			}
		}

		public bool UseUniqueId
		{
			get { return useUniqueId; }
		}

		/// <summary>
		/// The number of distinct IDs in the set.
		/// </summary>
		public int Count
		{
			get { return ids.Count; }
		}

		public void Add(int sequenceNumber)
		{
			if (useUniqueId) throw new InvalidOperationException(ImapStrings.MixedMessageSet);
			if (sequenceNumber <= 0 || sequenceNumber == int.MaxValue) throw new ArgumentOutOfRangeException("sequenceNumber", sequenceNumber, ImapStrings.SequenceNumberOutOfRange);
			AddId((uint) sequenceNumber);
		}

		private void AddId(uint id)
		{
			int index = ids.BinarySearch(id);
			if (index < 0) ids.Insert(~index, id);
		}

		/// <summary>
		/// The IDs in ascending order, runs written as ranges: 1, 2, 3, 5 and 9, 10 give "1:3,5,9,10".
		/// </summary>
		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();
			MessageIdRange range = null;
			foreach (uint id in ids)
			{
				MessageIdRange next = new MessageIdRange(id, id);
				MessageIdRange merged = range == null ? null : range.Merge(next);
				if (merged != null)
				{
					range = merged;
					continue;
				}
				Append(builder, range);
				range = next;
			}
			Append(builder, range);
			return builder.ToString();
		}

		private static void Append(StringBuilder builder, MessageIdRange range)
		{
			if (range == null) return;
			if (builder.Length > 0) builder.Append(',');
			builder.Append(range.ToString());
		}
	}
}

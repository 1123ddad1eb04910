using System;
using System.Collections;

namespace Quatezo.Net.Mail
{
	/// <summary>
	/// The IComparer implementation for IMAP-based messages.
	/// </summary>
	public class ImapMessageComparer : IComparer
	{
		private readonly bool quatezoSortAscending;
		private readonly ImapMessageComparisonMethod quatezoComparisonType;

		/// <summary>
		/// Creates a new ImapMessageComparer object. The messages will be sorted by the
		/// message sequence number in ascending order by default.
		/// </summary>
		public ImapMessageComparer() : this(ImapMessageComparisonMethod.SequenceNumber)
		{
		}

		/// <summary>
		/// Creates a new ImapMessageComparer object.
		/// </summary>
		/// <param name="comparerType">The comparison type to use.</param>
		public ImapMessageComparer(ImapMessageComparisonMethod comparerType) : this(comparerType, true) 
		{
		}

		/// <summary>
		/// Creates a new ImapMessageComparer object.
		/// </summary>
		/// <param name="comparerType">The comparison type to use.</param>
		/// <param name="ascending">Whether the messages are sorted in ascending order.</param>
		public ImapMessageComparer(ImapMessageComparisonMethod comparerType, bool ascending)
		{
			this.quatezoComparisonType = comparerType;
			this.quatezoSortAscending = ascending;
		}

		#region IComparer implementation

		/// <summary>
		/// Compares two specified ImapMessage objects.
		/// </summary>
		/// <param name="x">The first message.</param>
		/// <param name="y">The second message.</param>
		/// <returns>A value indicating the relative order of the two messages.</returns>
		public int Compare(object x, object y)
		{
			ImapMessage message1, message2;
			// Descending order swaps the arguments rather than negating the result, so both
			// directions share the same comparisons below.
			if(this.quatezoSortAscending)
			{
				message1 = x as ImapMessage;
				message2 = y as ImapMessage;
			}
			else
			{
				message1 = y as ImapMessage;
				message2 = x as ImapMessage;
			}

			// Both arguments must be non-null ImapMessage instances; a null or any other type
			// throws instead of being given a sort position.
			if(message1 == null)
			{
				throw new ArgumentException("x is null or not an ImapMessage object.");
			}

			if(message2 == null)
			{
				throw new ArgumentException("y is null or not an ImapMessage object.");
			}

			switch(this.quatezoComparisonType)
			{
				case ImapMessageComparisonMethod.From:
					// Addresses are compared by their string form with String.CompareTo, which is
					// culture-sensitive, so the order can differ between cultures.
					return message1.From.ToString().CompareTo(message2.From.ToString());

				case ImapMessageComparisonMethod.OriginationDate:
					DateTime date1 = message1.Date.UniversalTime;
					return date1.CompareTo(message2.Date.UniversalTime);
				
				case ImapMessageComparisonMethod.SequenceNumber:
					return message1.SequenceNumber.CompareTo(message2.SequenceNumber);

				case ImapMessageComparisonMethod.ReceivedDate:
					return message1.ReceivedDate.UniversalTime.CompareTo(message2.ReceivedDate.UniversalTime);

				case ImapMessageComparisonMethod.Subject:
					return message1.Subject.CompareTo(message2.Subject);

				case ImapMessageComparisonMethod.To:
					return message1.To.ToString().CompareTo(message2.To.ToString());

				default:
					// An unlisted comparison value is accepted by the constructor and only throws
					// once two messages are compared.
					throw new InvalidOperationException(string.Format("Unsupported ImapMessage comparison type '{0}'.", this.quatezoComparisonType));
			}
		}

		#endregion
	}
}

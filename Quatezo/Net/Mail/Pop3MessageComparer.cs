/*
 * Orders Pop3Message objects for non-generic sorting by one chosen key, in ascending or descending
 * order. The constructors chain so that the defaults are sequence number and ascending. Compare
 * swaps the operands for descending order, rejects anything that is not a message, then compares
 * the selected property.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Quatezo.Net.Mail
{
    public class Pop3MessageComparer : IComparer
    {
        /// <summary>
        /// The key is chosen once in the constructor and stays fixed for the comparer's lifetime.
        /// </summary>
        private readonly Pop3MessageComparisonMethod mComparerType;
        private readonly bool mAscending;

        public Pop3MessageComparer()
            : this(Pop3MessageComparisonMethod.SequenceNumber)
        {
        }

        public Pop3MessageComparer(Pop3MessageComparisonMethod comparerType)
            : this(comparerType, true)
        {
        }

        public Pop3MessageComparer(Pop3MessageComparisonMethod comparerType, bool ascending)
        {
            this.mComparerType = comparerType;
            this.mAscending = ascending;
        }

        public int Compare(object x, object y)
        {
            Pop3Message scopeX;
            Pop3Message scopeY;

            // Descending order swaps the operands instead of negating the result; for example,
            // sequence numbers 1 and 3 then compare as positive.
            if (this.mAscending)
            {
                scopeX = x as Pop3Message;
                scopeY = y as Pop3Message;
            }
            else
            {
                scopeX = y as Pop3Message;
                scopeY = x as Pop3Message;
            }

            if (scopeX == null)
            {
                throw new ArgumentException("x is null or not an Pop3Message object.");
            }

            if (scopeY == null)
            {
                throw new ArgumentException("y is null or not an Pop3Message object.");
            }

            switch (this.mComparerType)
            {
                case Pop3MessageComparisonMethod.From:
                    // From and To are compared by their string forms, using the culture-sensitive
                    // string.CompareTo.
                    return scopeX.From.ToString().CompareTo(scopeY.From.ToString());
                case Pop3MessageComparisonMethod.OriginationDate:
                    // Comparing universal time orders messages by actual instant, even when their
                    // offsets differ.
                    return scopeX.Date.UniversalTime.CompareTo(scopeY.Date.UniversalTime);
                case Pop3MessageComparisonMethod.SequenceNumber:
                    return scopeX.SequenceNumber.CompareTo(scopeY.SequenceNumber);
                case Pop3MessageComparisonMethod.Subject:
                    return scopeX.Subject.CompareTo(scopeY.Subject);
                case Pop3MessageComparisonMethod.To:
                    return scopeX.To.ToString().CompareTo(scopeY.To.ToString());
                // Any enum value outside the five handled cases throws rather than treating the
                // messages as equal.
                default:
                    throw new InvalidOperationException(string.Format("Unsupported Pop3Message comparison type '{0}'.", this.mComparerType));
            }
        }

    }
}

using System;
using System.Globalization;

namespace Quatezo.Net.Mail
{
	internal class MessageIdRange : IComparable
	{
		/// <summary>
		/// 2147483647 is the largest value of int. It marks the open end, and ToString prints it as
		/// "*".
		/// </summary>
		public static readonly MessageIdRange All = new MessageIdRange(1, 2147483647);

		private readonly uint _first;
		private readonly uint _last;

		/// <summary>
		/// The bounds are put in order, so (5, 2) is stored as 2..5.
		/// </summary>
		public MessageIdRange(uint first, uint last)
		{
			_first = Math.Min(first, last);
			_last = Math.Max(first, last);
		}

		public override string ToString()
		{
			if (_first == _last)
				return _first.ToString(CultureInfo.InvariantCulture);

			// Two adjacent IDs print as a list, for example "4,5" rather than "4:5".
			if (_first == _last - 1)
				return string.Format(CultureInfo.InvariantCulture, "{0},{1}",
					_first, _last);

			if (_last < 2147483647)
				return string.Format(CultureInfo.InvariantCulture, "{0}:{1}",
					_first, _last);

			return string.Format(CultureInfo.InvariantCulture, "{0}:*",
				_first);
		}

		public bool Contains(uint id)
		{
			return id >= _first && id <= _last;
		}

		public MessageIdRange Merge(MessageIdRange other)
		{
			// Merges when other starts inside or right after this range, for example 1..3 with
			// 4..6 gives 1..6. The result takes the larger end of the two, and it assumes the ranges
			// are sorted by start. When other._first is 0, the subtraction wraps around to uint.MaxValue.
			if (Contains(other._first) || _last == other._first - 1)
				return new MessageIdRange(_first, Math.Max(_last, other._last));
			return null;
		}

		public bool IsAll
		{
			get { return (_first == 1) && (_last == 2147483647); }
		}

		/// <summary>
		/// Orders ranges by their first ID only, so that Merge can be applied to neighbouring
		/// ranges.
		/// </summary>
		public int CompareTo(object obj)
		{
			var range = (MessageIdRange) obj;
			return _first.CompareTo(range._first);
		}
	}
}

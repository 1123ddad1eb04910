using System;

namespace Quatezo.Security.Certificates
{
	/// <summary>
	/// Represents information for OCSP response generating.
	/// </summary>
	internal class OcspResponseInfo
	{
		private DateTime thisUpdate;
		private DateTime nextUpdate;

		/// <summary>
		/// Initializes a new instance starting at the current minute, with the next update seven days later.
		/// </summary>
		public OcspResponseInfo()
		{
			DateTime now = DateTime.Now;
			// Truncated to the minute, as certificate dates are. For example, 09:15:48 gives
			// 09:15:00, and the next update falls at the same time seven days later.
			thisUpdate = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0);
			nextUpdate = thisUpdate.AddDays(7d);
		}

		public DateTime ThisUpdate
		{
			get
			{
				return thisUpdate;
			}
			set
			{
				if (value.ToUniversalTime().Year < 1970)
				{
					throw new ArgumentException("Invalid date.", "value");
				}
				thisUpdate = value;
			}
		}

		public DateTime NextUpdate
		{
			get
			{
				return nextUpdate;
			}
			set
			{
				if (value.ToUniversalTime().Year < 1970)
				{
					throw new ArgumentException("Invalid date.", "value");
				}
				nextUpdate = value;
			}
		}
	}
}

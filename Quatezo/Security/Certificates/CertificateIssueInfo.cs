using System;

namespace Quatezo.Security.Certificates
{
	/// <summary>
	/// Represents information for X.509 certificate issuing.
	/// </summary>
	internal class CertificateIssueInfo
	{
		/// <summary>
		/// Initializes a new instance that is effective from the current minute and expires one year later.
		/// </summary>
		public CertificateIssueInfo()
		{
			// Seconds and sub-second ticks are dropped. For example, 10:42:37.5 becomes 10:42:00,
			// and expiry falls on the same minute one year later.
			DateTime now = DateTime.Now;
			// The rebuilt value has DateTimeKind.Unspecified rather than Local, so ToUniversalTime
			// treats it as local time.
			effectiveDate = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0);
			expirationDate = effectiveDate.AddYears(1);
		}

		#region ========== 本机构信息 ==========

		private byte[] serialNumber;
		/// <summary>
		/// Starts null; the Subject setter rejects null, so once assigned it cannot be cleared.
		/// </summary>
		private DistinguishedName subject;

		/// <summary>
		/// Returns the serial number to use for the certificate being issued, or 
		/// <b>null</b> if none was explicitly set.
		/// </summary>
		/// <seealso cref="SetSerialNumber(byte[])"/>
		public byte[] GetSerialNumber()
		{
			if (serialNumber == null)
			{
				return null;
			}
			// Returns a copy so callers cannot change the stored serial number through the
			// returned array.
			return (byte[])serialNumber.Clone();
		}

		/// <summary>
		/// Sets the serial number to assign to the X.509 certificate being issued. The serial number 
		/// must not be empty.
		/// </summary>
		/// <remarks>
		/// Certificate serial numbers are integer values which uniquely identify a certificate within the issuing 
		/// CA's domain. If a serial number is specified for this certificate, provide it using octets in big-endian order.
		/// </remarks>
		public void SetSerialNumber(byte[] serialNumber)
		{
			if (serialNumber == null)
			{
				throw new ArgumentNullException("serialNumber");
			}
			if (serialNumber.Length == 0)
			{
				throw new ArgumentException("Empty serial number.", "serialNumber");
			}

			// Stores a copy so later changes to the caller's array do not alter the serial number.
			this.serialNumber = (byte[])serialNumber.Clone();
		}

		/// <summary>
		/// Sets the serial number to assign to the X.509 certificate being issued using the 
		/// big-endian representation of the specified integer.
		/// </summary>
		public void SetSerialNumber(int serialNumber)
		{
			SetSerialNumber(new AsnInteger(serialNumber).Value);
		}

		/// <summary>
		/// Gets or sets the subject information for the X.509 certificate being issued.
		/// </summary>
		public DistinguishedName Subject
		{
			get
			{
				return subject;
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("value");
				}
				subject = value;
			}
		}

		#endregion

		#region ========== 证书内容 ==========

		private KeyUsageFlags usage = KeyUsageFlags.DigitalSignature | KeyUsageFlags.KeyEncipherment;

		/// <summary>
		/// Gets or sets the certificate usage flags for the X.509 certificate being issued.
		/// </summary>
		public KeyUsageFlags Usage
		{
			get
			{
				return usage;
			}
			set
			{
				usage = value;
			}
		}

		/// <summary>
		/// Never null: it starts empty and SetPolicies maps null to an empty array, so GetPolicies
		/// can always clone it.
		/// </summary>
		private string[] policies = new string[0];

		/// <summary>
		/// Gets the certificate policies to be included in the X.509 certificate being issued. Each OID is represented as a string.
		/// </summary>
		public string[] GetPolicies()
		{
			return (string[])policies.Clone();
		}

		/// <summary>
		/// Sets the certificate policies to be included in the X.509 certificate being issued.
		/// </summary>
		public void SetPolicies(string[] policies)
		{
			if (policies == null)
			{
				this.policies = new string[0];
				return;
			}
			this.policies = (string[])policies.Clone();
		}

		private DateTime effectiveDate;

		/// <summary>
		/// Gets or sets the date and time when the X.509 certificate being issued becomes effective. The issued certificate 
		/// will not be valid prior to the specified point in time.
		/// </summary>
		public DateTime EffectiveDate
		{
			get
			{
				return effectiveDate;
			}
			set
			{
				// Any value before 1970 in UTC is rejected. Local and Unspecified values are
				// converted from local time first, so the cutoff shifts by the local offset.
				if (value.ToUniversalTime().Year < 1970)
				{
					throw new ArgumentException("Invalid date.", "value");
				}
				effectiveDate = value;
			}
		}

		private DateTime expirationDate;

		/// <summary>
		/// Gets or sets the date and time when the X.509 certificate being issued expires. The issued certificate will not be valid past 
		/// the specified point in time.
		/// </summary>
		public DateTime ExpirationDate
		{
			get
			{
				return expirationDate;
			}
			set
			{
				if (value.ToUniversalTime().Year < 1970)
				{
					throw new ArgumentException("Invalid date.", "value");
				}
				expirationDate = value;
			}
		}

		/// <summary>
		/// No setter; callers add extensions to this one instance in place.
		/// </summary>
		private CertificateExtensions extensions = new CertificateExtensions();

		/// <summary>
		/// Gets the set of certificate extensions that will be included in the certificate that is being issued.
		/// </summary>
		public CertificateExtensions Extensions
		{
			get
			{
				return extensions;
			}
		}

		private CrlDistributionPoints extendedKeyUsages = new CrlDistributionPoints();

		/// <summary>
		/// Gets the set of X.509 extended key usages that will be included in the certificate that is being issued.
		/// </summary>
		public CrlDistributionPoints ExtendedKeyUsages
		{
			get
			{
				return extendedKeyUsages;
			}
		}

		private string trackingInfo;

		/// <summary>
		/// Gets or sets arbitrary tracking text for the certificate being issued.
		/// Only ISO 646 characters are allowed.
		/// </summary>
		public string TrackingInfo
		{
			get
			{
				return trackingInfo;
			}
			set
			{
				// ISO 646 check
				for (int position = 0; position < value.Length; position++)
				{
					System.Char character = value[position];
					// The allowed range is 32 to 127 inclusive, so space and DEL pass while tab,
					// newline and any non-ASCII character throw. The message reports the first
					// offending index.
					if ((character < ' ') || (character >= 128))
					{
						throw new ArgumentException(String.Format("Invalid character at position {0}.", position), "value");
					}
				}

				trackingInfo = value;
			}
		}

		private string[] subjectTypes;

		/// <summary>
		/// Sets the subject certificate type values to be included in the X.509 certificate being issued. 
		/// An empty array is treated as null.
		/// </summary>
		public void SetSubjectTypes(string[] subjectTypes)
		{
			if (subjectTypes != null && subjectTypes.Length == 0)
			{
				// An empty array is stored as null, so GetSubjectTypes reports "not set" the same
				// way for both.
				subjectTypes = null;
			}
			// The array is kept by reference, unlike policies, so later changes by the caller show
			// through.
			this.subjectTypes = subjectTypes;
		}

		/// <summary>
		/// Returns the subject certificate type values to be included in the certificate that is being issued, or 
		/// null if none were explicitly set.
		/// </summary>
		public string[] GetSubjectTypes()
		{
			return subjectTypes;
		}

		#endregion
	}
}

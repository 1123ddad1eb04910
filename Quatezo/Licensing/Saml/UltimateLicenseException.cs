/*
 * Defines the exception raised for licensing failures, which carries an
 * UltimateLicenseExceptionStatus code. The status-taking constructors build their message from
 * that code through GetMessage. Binary serialization keeps the status as an int under the key
 * "Status", which GetObjectData writes and the protected constructor reads back.
 */
using System;
using System.Web;
using System.Security;
using System.Security.Cryptography;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Quatezo.Licensing.Ftp;

namespace Quatezo.Licensing.Saml
{
    [Serializable]
    public class UltimateLicenseException : Exception, ISerializable
    {
        internal const string ProductName = "UltimateSaml";

        UltimateLicenseExceptionStatus status;

        public UltimateLicenseException(string message) : base(message) {
        }

        protected UltimateLicenseException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            // The key and int type must match what GetObjectData writes; GetInt32 throws a
            // SerializationException if "Status" is absent.
            this.status = (UltimateLicenseExceptionStatus)info.GetInt32("Status");
        }

        public UltimateLicenseException(string message, Exception innerException) 
            : base(message, innerException) { }


        internal UltimateLicenseException(UltimateLicenseExceptionStatus licenseStatus)
            : base(GetMessage(licenseStatus)) { }

        internal UltimateLicenseException(UltimateLicenseExceptionStatus licenseStatus, Exception innerException)
            : base(GetMessage(licenseStatus), innerException) { }


        /// <summary>
        /// Maps a status to fixed user-facing text. Statuses without a case get null, so the base
        /// Exception falls back to its default message.
        /// </summary>
        static string GetMessage(UltimateLicenseExceptionStatus licenseStatus)
        {
            switch (licenseStatus)
            {
                case UltimateLicenseExceptionStatus.InvalidKey:
                    return "The license key is invalid or has been deactivated. Please contact Quatezo Sales Team at sales@vendor.example.";

                case UltimateLicenseExceptionStatus.InvalidDate:
                    return "Invalid trial period. Your UltimateSaml assemblies are malformed or your local time is not correct. Please contact Quatezo Sales Team at sales@vendor.example.";

                case UltimateLicenseExceptionStatus.LicenseExpired:
                    return "Your trial UltimateSaml is expired. Please contact Quatezo Sales Team at sales@vendor.example.";
            }

            return null;

        }

        [SecurityCritical]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            // The base call runs first so the message, inner exception and stack trace are stored
            // before the extra status field.
            base.GetObjectData(info, context);
            info.AddValue("Status", (int)status, typeof(int));
        }

        /// <summary>
        /// Public and settable, so callers can set or change the status after construction.
        /// </summary>
        public UltimateLicenseExceptionStatus Status
        {
            get { return status; }
            set { status = value; }
        }
    }
}

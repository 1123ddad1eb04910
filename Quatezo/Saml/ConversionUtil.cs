using System;

namespace Quatezo.Saml
{
    /// <summary>
    /// <see cref="SamlUtility"/>'s conversions under the names the request and statement classes use.
    /// </summary>
    internal static class ConversionUtil
    {
        public static bool ParseBoolean(string value) { return SamlUtility.ConvertFromString(value); }

        public static DateTime ParseDateTimeUtc(string dateTime) { return SamlUtility.ConvertToDateTime(dateTime); }

        public static string ToDateTimeUtc(DateTime dateTime) { return SamlUtility.ConvertToString(dateTime); }
    }
}

/*
 * Reasons a license check can fail: an invalid key, an invalid date, or an expired license.
 */
namespace Quatezo.Licensing.Ftp {
    public enum UltimateLicenseExceptionStatus {
        InvalidKey,
        InvalidDate,
        LicenseExpired
    }
}

/*
 * Alert severity levels, with None as the zero default.
 */
namespace Quatezo.Net.Secure {
    enum TlsAlertLevel {
        None = 0,
        Warning = 1,
        Fatal = 2
    }
}

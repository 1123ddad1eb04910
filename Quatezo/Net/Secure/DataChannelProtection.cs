/*
 * Data channel protection levels, either Clear (the zero default) or Private.
 */
namespace Quatezo.Net.Secure {
    enum DataChannelProtection {
        Clear = 0,
        Private = 1
    }
}

/*
 * Close directions; BiBoth is 3, numerically Read and Write together.
 */
namespace Quatezo.Net.Secure {
    enum CloseRequestType {
        Bidirectional = 0,
        Read = 1,
        Write = 2,
        BiBoth = 3
    }
}

/*
 * Which side of a connection is meant, with Both as the zero default.
 */
namespace Quatezo.Net.Secure {
    enum ConnectionEnd {
        Both = 0,
        Server = 1,
        Client = 2
    }
}

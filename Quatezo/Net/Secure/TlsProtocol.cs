/*
 * Protocol versions whose numbers do not follow protocol age, since Ssl3 is 3.
 */
namespace Quatezo.Net.Secure {
    internal enum TlsProtocol {
        Tls10 = 1,
        Tls11 = 2,
        Ssl3 = 3,
    }
}

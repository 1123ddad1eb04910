/*
 * Handshake stages numbered explicitly; Complete is 15, and no member has the value 2.
 */
namespace Quatezo.Net.Secure {
    enum HandshakeStep {
        None = 0,
        ClientHello = 1,
        ServerCertificate = 3,
        KeyExchange = 4,
        ChangeCipherSpec = 5,
        Finished = 6,
        Complete = 15
    }
}

/*
 * Contract for a secure channel: its protocol, a read that returns a count, a write with flush
 * flags, and a pending count.
 */
namespace Quatezo.Net.Secure {
    internal interface ISecureChannel {
        TlsProtocol Protocol { get; }
        void Write(byte[] buffer, int offset, int count, SecureWriteFlags flags);
        int Read(byte[] buffer, int offset, int count);
        int GetPendingCount();
    }
}

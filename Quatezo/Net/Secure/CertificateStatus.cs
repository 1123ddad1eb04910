/*
 * Certificate check results as bit flags, where Trusted, 0, means no problem bit is set.
 */
using System;

namespace Quatezo.Net.Secure {
    [Flags]
    enum CertificateStatus {
        /// <summary>
        /// Because Trusted is zero, HasFlag(Trusted) is true for any value, so test trust by
        /// equality with Trusted.
        /// </summary>
        Trusted = 0,
        Invalid = 1,
        Revoked = 2,
        SignerNotFound = 4,
        SignerNotCA = 8,
        /// <summary>
        /// 8192 falls between the other bits in numeric order.
        /// </summary>
        UnknownError = 8192,
        Insecure = 16,
        Expired = 32,
        NotActivated = 64,
        NameMismatch = 128,
        UntrustedRoot = 256,
        InvalidSignature = 512,
        InvalidUsage = 1024,
        InvalidExtension = 2048,
        InvalidBasicConstraints = 4096,
        PartialChain = 16384,
        RevocationUnknown = 65536,
        Cyclic = 131072,
        InvalidPolicy = 262144
    }
}

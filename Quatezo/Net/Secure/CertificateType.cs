/*
 * Certificate kinds as flags; Any is 3, which is X509 and Pgp together.
 */
using System;

namespace Quatezo.Net.Secure {
    [Flags]
    enum CertificateType {
        X509 = 1,
        Pgp = 2,
        Any = 3
    }
}

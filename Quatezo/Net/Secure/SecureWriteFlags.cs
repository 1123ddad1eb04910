/*
 * Write flags where FlushAll is 3, so it also contains the Flush bit.
 */
using System;

namespace Quatezo.Net.Secure {
    [Flags]
    enum SecureWriteFlags {
        None = 0,
        Flush = 1,
        FlushAll = 3
    }
}

/*
 * Server features as combinable bit flags, with short aliases for some of them.
 */
using System;

namespace Quatezo.Net {
    [Flags]
    public enum FtpFeatures : long {
        None = 0L,
        MachineProcessingList = 1L,
        ModifyFileModificationTime = 4L,
        PreTransferCommand = 8L,
        SetSecuredClientNegotiation = 16L,
        XcrcChecksum = 32L,
        Xmd5Hash = 64L,
        Xsha1Hash = 128L,
        ModeZlib = 256L,
        HostCommand = 512L,
        Utf8Encoding = 1024L,
        /// <summary>
        /// 2047 sets every bit from 1 to 1024, so it also includes the value 2, which no member
        /// names.
        /// </summary>
        All = 2047L,
        /// <summary>
        /// These aliases share the values of the long names above, so each pair compares equal.
        /// </summary>
        Mlsd = MachineProcessingList,
        Mfmt = ModifyFileModificationTime,
        ModeZ = ModeZlib,
        Host = HostCommand
    }
}

/*
 * Checksum kinds CRC, MD5 and SHA-1, numbered 0 to 2, with Crc as the default.
 */
namespace Quatezo.Net {
    public enum FtpChecksumType {
        Crc = 0,
        MD5 = 1,
        SHA1 = 2
    }
}

/*
 * Compression methods numbered from 1, so the zero default names no member.
 */
namespace Quatezo.Net {
    enum CompressionMethod {
        Null = 1,
        Zlib = 2
    }
}

/*
 * Transfer modes with explicit values 1 to 3; Block is listed first but holds 3.
 */
namespace Quatezo.Net {
    public enum FtpTransferMode {
        Block = 3,
        Stream = 1,
        ZlibCompressed = 2
    }
}

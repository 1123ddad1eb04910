/*
 * Entry kinds: file, directory or symbolic link, with File as the zero default.
 */
namespace Quatezo.Net {
    public enum FtpFileType {
        File = 0,
        Directory = 1,
        Symlink = 2
    }
}

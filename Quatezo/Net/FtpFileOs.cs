/*
 * Platform kinds with implicit values from 0, so Unknown is the default and inserting a member
 * renumbers every member after it.
 */
namespace Quatezo.Net {
    public enum FtpFileOs {
        Unknown,
        Unix,
        Dos,
        EpLf,
        Vms,
        VmsError,
        Custom,
        Mlsd,
        Ibm4690,
        Zos,
        TandemGuardian,
        Transnet,
        As400
    }
}

/*
 * Server products numbered explicitly from 0 to 18, with GenericFtp as the zero default, so a new
 * member needs its own value.
 */
namespace Quatezo.Net {
    public enum FtpServerType {
        GenericFtp = 0,
        GlobalScape = 1,
        ConnectEnterpriseUnix = 2,
        WsFtp = 3,
        Nofeel = 4,
        FileZilla = 5,
        Gene6 = 6,
        MsFtp7 = 7,
        Tumbleweed = 8,
        MsFtp5 = 9,
        Xfb = 10,
        Zftp = 11,
        Servu = 12,
        VsFtpd = 13,
        VShell = 14,
        EdiPubnet = 15,
        Cerberus = 16,
        BlueCoat = 17,
        IbmFtp = 18
    }
}

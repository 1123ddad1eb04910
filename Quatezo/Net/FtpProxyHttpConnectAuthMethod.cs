namespace Quatezo.Net {
    /// <summary>
    /// Authentication schemes available for an HTTP CONNECT proxy.
    /// </summary>
    public enum FtpProxyHttpConnectAuthMethod {
        // Summary:
        //     Authetication method Basic.
        Basic = 0,
        // Summary:
        //     Authetication method NTLM.
        Ntlm = 1,
    }
}

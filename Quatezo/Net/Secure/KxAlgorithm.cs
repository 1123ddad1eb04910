/*
 * Key exchange algorithms numbered 1 to 12, so the zero default names no member.
 */
namespace Quatezo.Net.Secure {
    enum KxAlgorithm {
        Null = 1,
        AnonDh = 2,
        TrsaExport = 3,
        Dhe_Dss = 4,
        Dhe_Rsa = 5,
        AnonDhExport = 6,
        Rsa = 7,
        Dh_Dss = 8,
        Dh_Rsa = 9,
        Srp = 10,
        Srp_Dss = 11,
        Srp_Rsa = 12
    }
}

/*
 * Uint choices numbered 1 to 5; the default value zero names no member.
 */
namespace SolbeTec.Plugins.Build
{
    enum WinTrustDataChoice : uint
    {
        File = 1,
        Catalog = 2,
        Blob = 3,
        Signer = 4,
        Certificate = 5,
    }
}

/*
 * Uint enum with explicit values 0 to 4; Ignore is the default zero.
 */
namespace SolbeTec.Plugins.Build
{
    enum WinTrustDataStateAction : uint
    {
        Ignore = 0,
        Verify = 1,
        Close = 2,
        AutoCache = 3,
        AutoCacheFlush = 4,
    }
}

/*
 * Implicit int values run from Checking 0 to Idle 4, so the default is Checking, not Idle.
 */
namespace SolbeTec.Plugins.Build
{
    enum eConnectionStatus : int
    {
        Checking,
        Success,
        Success_NoDevices,
        Failed,
        Idle,
    }
}

/*
 * Implicit int values run from Nothing 0 to ForceStop 6, so the default is Nothing.
 */
namespace SolbeTec.Plugins.Build
{
    enum eBuildType : int
    {
        Nothing,
        Run,
        PrePackage,
        Package,
        Clean,
        // Special
        Stopping,
        ForceStop
    }
}

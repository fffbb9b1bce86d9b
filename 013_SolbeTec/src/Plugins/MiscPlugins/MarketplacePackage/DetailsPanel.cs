/*
 * Callback types for a job: progress as a float percent, and a success flag with optional data.
 */
namespace SolbeTec.Plugins.MiscPlugins.MarketplacePackage
{
    internal delegate void JobProgressCallback(float progressPercent);
    internal delegate void JobResultCallback(bool _bSuccess, object _data = null);
}

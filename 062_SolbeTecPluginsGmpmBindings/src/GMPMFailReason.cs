/*
 * Enumerates the failure causes a GMPMResult carries, each mapped to a PackageInstallFailReason.
 */
namespace SolbeTec.Plugins.GmpmBindings
{
    enum GMPMFailReason
    {
        None,
        InvokeMultiple,
        InvalidPackagesFile,
        InvalidInstallDir,
        InvalidRemote,
        UnableToExtractNpm,
        GmpmFailed,
        GmpmAssemblyNotLoaded,
    }
}

/*
 * Enumerates the reasons an install result can carry; the consumer and the stub both report
 * InternalException.
 */
namespace SolbeTec.Plugins.PackageManager;

public enum PackageInstallFailReason
{
    None,
    InvokeMultiple,
    InvalidPackagesFile,
    PackageNotValidWithIDE,
    InvalidInstallDir,
    InvalidRemote,
    UnableToExtractNPM,
    GMPMFailed,
    GMPMAssemblyNotLoaded,
    InternalException
}

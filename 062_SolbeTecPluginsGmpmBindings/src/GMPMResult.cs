/*
 * Holds a run's outcome as a success flag, message, failure cause and exit code, and converts it
 * to a PackageInstallResult, translating the cause into the matching PackageInstallFailReason for
 * failures.
 */
using SolbeTec.Plugins.PackageManager;

namespace SolbeTec.Plugins.GmpmBindings
{
    record GMPMResult
    {
        public bool success;
        public string message = string.Empty;
        public GMPMFailReason reason;
        public int exitCode;

        /// <summary>
        /// Only the success flag is required, so new GMPMResult(false) yields an empty message,
        /// reason None and exit code 0.
        /// </summary>
        public GMPMResult(bool _success, string _message = "", GMPMFailReason _reason = GMPMFailReason.None, int _exitCode = 0)
        {
            success = _success;
            message = _message;
            reason = _reason;
            exitCode = _exitCode;
        }

        public PackageInstallResult ToPackageInstallResult()
        {
            // On success the message, reason and exit code are dropped, since none of them reach
            // PackageInstallResult.Success.
            if (success)
            {
                return PackageInstallResult.Success;
            }

            return PackageInstallResult.Failure(GmpmFailReasonToPackageResultFailReason(reason), message, exitCode);
        }

        private static PackageInstallFailReason GmpmFailReasonToPackageResultFailReason(GMPMFailReason gmpmFailReason)
        {
            // Any value outside the named members, such as a cast integer, falls back to None
            // instead of throwing.
            return gmpmFailReason switch
            {
                GMPMFailReason.None => PackageInstallFailReason.None,
                GMPMFailReason.InvokeMultiple => PackageInstallFailReason.InvokeMultiple,
                GMPMFailReason.InvalidPackagesFile => PackageInstallFailReason.InvalidPackagesFile,
                GMPMFailReason.InvalidInstallDir => PackageInstallFailReason.InvalidInstallDir,
                GMPMFailReason.InvalidRemote => PackageInstallFailReason.InvalidRemote,
                GMPMFailReason.UnableToExtractNpm => PackageInstallFailReason.UnableToExtractNPM,
                GMPMFailReason.GmpmFailed => PackageInstallFailReason.GMPMFailed,
                GMPMFailReason.GmpmAssemblyNotLoaded => PackageInstallFailReason.GMPMAssemblyNotLoaded,
                _ => PackageInstallFailReason.None,
            };
        }
    }
}

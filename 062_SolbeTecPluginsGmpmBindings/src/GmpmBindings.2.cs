/*
 * Defines the failure reasons and the result record that the install path returns, and converts
 * them into the package manager's PackageInstallResult so that callers outside these bindings see
 * a single result type. A result whose success flag is set maps to PackageInstallResult.Success,
 * whatever its other fields hold. Otherwise the reason is mapped member for member onto
 * PackageInstallFailReason and passed on with the message and exit code.
 */
using System.Runtime.InteropServices;
using Newtonsoft.Json;

namespace SolbeTec.Plugins.GmpmBindings
{
    /// <summary>
    /// Each member has a same-named counterpart in PackageInstallFailReason. Adding a member here
    /// needs a matching arm in GmpmFailReasonToPackageResultFailReason, or the new member falls to
    /// the discard arm and maps to None.
    /// </summary>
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

    record GMPMResult {
        public bool success;
        public string message = string.Empty;
        public GMPMFailReason reason;
        public int exitCode;

        /// <summary>
        /// Only success is required, so new GMPMResult(true) is a success with an empty message,
        /// reason None and exit code 0.
        /// </summary>
        public GMPMResult(bool _success, string _message = "", GMPMFailReason _reason = GMPMFailReason.None, int _exitCode = 0) {
            success = _success;
            message = _message;
            reason = _reason;
            exitCode = _exitCode;
        }

        public SolbeTec.Plugins.PackageManager.PackageInstallResult ToPackageInstallResult() {
            if (success) {
                return SolbeTec.Plugins.PackageManager.PackageInstallResult.Success;
            }

            return SolbeTec.Plugins.PackageManager.PackageInstallResult.Failure(GmpmFailReasonToPackageResultFailReason(reason), message, exitCode);
        }

        /// <summary>
        /// Any value outside the listed members, such as an integer cast to the enum, maps to None
        /// through the discard arm.
        /// </summary>
        static SolbeTec.Plugins.PackageManager.PackageInstallFailReason GmpmFailReasonToPackageResultFailReason(GMPMFailReason gmpmFailReason) {
            return gmpmFailReason switch {
                GMPMFailReason.None => SolbeTec.Plugins.PackageManager.PackageInstallFailReason.None,
                GMPMFailReason.InvokeMultiple => SolbeTec.Plugins.PackageManager.PackageInstallFailReason.InvokeMultiple,
                GMPMFailReason.InvalidPackagesFile => SolbeTec.Plugins.PackageManager.PackageInstallFailReason.InvalidPackagesFile,
                GMPMFailReason.InvalidInstallDir => SolbeTec.Plugins.PackageManager.PackageInstallFailReason.InvalidInstallDir,
                GMPMFailReason.InvalidRemote => SolbeTec.Plugins.PackageManager.PackageInstallFailReason.InvalidRemote,
                GMPMFailReason.UnableToExtractNpm => SolbeTec.Plugins.PackageManager.PackageInstallFailReason.UnableToExtractNpm,
                GMPMFailReason.GmpmFailed => SolbeTec.Plugins.PackageManager.PackageInstallFailReason.GmpmFailed,
                GMPMFailReason.GmpmAssemblyNotLoaded => SolbeTec.Plugins.PackageManager.PackageInstallFailReason.GmpmAssemblyNotLoaded,
                _ => SolbeTec.Plugins.PackageManager.PackageInstallFailReason.None
            };
        }
    }
}

/*
 * Carries the outcome of a package install: a fail reason, where None means success, plus an
 * optional message and exit code.
 */
namespace SolbeTec.Plugins.PackageManager
{
    public class PackageInstallResult
    {
        public bool WasSuccess => FailReason == PackageInstallFailReason.None;
        public PackageInstallFailReason FailReason { get; }
        public string Message { get; }
        public int ExitCode { get; }

        /// <summary>
        /// Creates a new instance on every access.
        /// </summary>
        public static PackageInstallResult Success => new PackageInstallResult(PackageInstallFailReason.None);
        public static PackageInstallResult Failure(PackageInstallFailReason failReason, string message = "", int exitCode = 0)
        {
            // Asking for a failure with reason None yields a plain success, and the given message
            // and exit code are dropped.
            if (failReason == PackageInstallFailReason.None)
            {
                return Success;
            }
            
            return new PackageInstallResult(failReason, message, exitCode);
        }
        
        /// <summary>
        /// Private, so results can only be created through Success and Failure.
        /// </summary>
        private PackageInstallResult(PackageInstallFailReason failReason, string message = "", int exitCode = 0)
        {
            FailReason = failReason;
            Message = message;
            ExitCode = exitCode;
        }
    }
}

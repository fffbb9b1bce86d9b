namespace SolbeTec.Plugins.PackageManager
{

    /// <summary>
    /// Represents the install fail reason.
    /// </summary>
    public enum PackageInstallFailReason
    {
        /// <summary>
        /// No error.
        /// </summary>
        None,

        /// <summary>
        /// Multiple invocations of InstallPackage are in progress.
        /// </summary>
        InvokeMultiple,

        /// <summary>
        /// The package file is invalid: Check if items or extension options property is set.
        /// </summary>
        InvalidPackagesFile,

        /// <summary>
        /// Because the internal installation path does its own checks for IDE version
        /// </summary>
        PackageNotValidWithIDE,

        /// <summary>
        /// The provided packages install directory is invalid
        /// </summary>
        InvalidInstallDir,

        /// <summary>
        /// The provided remote URL is invalid
        /// </summary>
        InvalidRemote,

        /// <summary>
        /// Error extracting the NPM package.
        /// </summary>
        UnableToExtractNPM,

        /// <summary>
        /// The GMPM process manager failed during installation
        /// </summary>
        GMPMFailed,

        /// <summary>
        /// The GMPM assembly was not properly loaded to invoke the GMPM process
        /// </summary>
        GMPMAssemblyNotLoaded,

        /// <summary>
        /// An internal exception happened
        /// </summary>
        InternalException
    }
}

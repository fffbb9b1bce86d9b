using System.Collections.Generic;

namespace gmpm.PackageClients
{
    /// <summary>
    /// Each back-end must implement every member here, as there are no default bodies. Most
    /// operations return an int rather than throwing, so callers can treat the value as a status,
    /// while RegistryLogin returns a bool.
    /// </summary>
    internal abstract class PackageClient
    {
        /// <summary>
        /// Parses the command line specified by the user into a list.
        /// </summary>
        /// <param name="args">String array of command line arguments</param>
        /// <returns>List of parsed command-line arguments.</returns>
        internal abstract List<string> ParseCommandLineOptions(string[] args);

        /// <summary>
        /// Publishes the selected package(s) to the user or organizations publishing
        /// registry.
        /// </summary>
        /// <param name="packageOrListFile">A filepath the specifies a single package, or a
        /// list file specifying a collection of packages to publish.</param>
        internal abstract int Publish(string packageOrListFile, string registry, string username, string password);

        /// <summary>
        /// Unpublishes the files specified. Can either take a list of packageAndVersions, or any package file.
        /// </summary>
        /// <param name="packageOrListFile">A filepath the specifies a single package, or a
        /// list file specifying a collection of packages to unpublish.</param>
        internal abstract int Unpublish(string packageOrListFile, string registry, string versionOrTag);

        /// <summary>
        /// Installs the packages named by packageFile into installPath, fetching them from the
        /// given registry. Unlike Publish, no credentials are passed here, so any authentication
        /// this needs must already be in place, for example from an earlier RegistryLogin.
        /// </summary>
        internal abstract int Install(string packageFile, string installPath, string registry);

        /// <summary>
        /// Removes the packages named by packageFile from installPath. No registry is taken, so
        /// implementations work only from what is installed locally. The int result follows the
        /// same status convention as Install, so callers can handle both the same way.
        /// </summary>
        internal abstract int Uninstall(string packageFile, string installPath);

        /// <summary>
        /// Logs a user into specified registry.
        /// </summary>
        /// <param name="registryUrl">The registry URL that the user is logging
        /// into.</param>
        /// <param name="username">The username of the user that's logging in.</param>
        /// <param name="password">The password of the user that's logging in.</param>
        /// <returns>
        /// True if the user is able to successfully login via the registry.
        /// False if authentication fails.
        /// </returns>
        internal abstract bool RegistryLogin(string registryUrl, string username, string password);

        /// <summary>
        /// Retrieves a "pull" of available GM packages and their associated package
        /// data, provided that our active user has read access to packages.
        /// </summary>
        /// <param name="registryUrl">The registry URL that the packages will be
        /// pulled from.</param>
        /// <param name="username">Username of active user.</param>
        /// <param name="password">Password of active user.</param>
        internal abstract Dictionary<string, object> GetAllAvailablePackages(string registryUrl, string username, string password);

        /// <summary>
        /// Retrieves a list of all available package versions that are associated with
        /// the scoped package name, from a given registry.
        /// </summary>
        /// <param name="registryUrl">The registry URL that the packages will be pulled from.</param>
        /// <param name="scopedPackageName">The scoped package name with which to find the
        /// associated packages.</param>
        /// <param name="username">Username of active user.</param>
        /// <param name="password">Password of active user.</param>
        /// <returns>A list of every available package version with specified scoped
        /// package name.</returns>
        internal abstract List<string> GetAllPackageVersions(string registryUrl, string scopedPackageName, string username, string password);

        /// <summary>
        /// Retrieves the path to the package.json file of an installed module.
        /// </summary>
        /// <param name="installRoot">Path to root of installation directory.</param>
        /// <param name="scopedPackageName">Name, including scope, of the module.</param>
        /// <returns>
        /// Path to package.json file of installed module.
        /// <code>""</code> if module or package.json file not found.
        /// </returns>
        internal abstract string GetInstalledPackageJsonFile(string installRoot, string scopedPackageName);

        /// <summary>
        /// Retrieves the installed version of an installed module.
        /// </summary>
        /// <param name="installRoot">Path to where the module is installed.</param>
        /// <param name="scopedPackageName">Name of module including scope.</param>
        /// <returns>
        /// Version of installed module if found.
        /// <code>""</code> otherwise.
        /// </returns>
        internal abstract string GetInstalledPackageVersion(string installRoot, string scopedPackageName);

        /// <summary>
        /// Retrieves the package dependencies of a specified installed package.
        /// </summary>
        /// <param name="installRoot">Root of installation directory.</param>
        /// <param name="packageVersion">Scoped package name with version.</param>
        /// <returns>
        /// A list of scoped package names/versions.
        /// </returns>
        internal abstract List<PackageAndVersion> GetInstalledPackageDependencies(string installRoot, PackageAndVersion packageVersion);

        /// <summary>
        /// For all installed modules, retrieves their dependencies.
        /// </summary>
        /// <param name="installRoot">Root of installation directory.</param>
        /// <returns>A dictionary keyed by installed package, value is list of dependencies such as that from this function's counterpart.</returns>
        internal abstract Dictionary<PackageAndVersion, List<PackageAndVersion>> GetAllInstalledPackageDependencies(string installRoot);

        /// <summary>
        /// Creates a file representation of a GameMaker project, to read in later.
        /// </summary>
        /// <param name="packageNamesToVersion">Dictionary of scoped package names, and their associated versions.</param>
        /// <param name="projectName">YYP name of project.</param>
        /// <returns>Outputs file path of the created package file.</returns>
        internal abstract string CreateProjectPackageFile(Dictionary<string, string> packageNamesToVersion, string projectName);

        /// <summary>
        /// Closes any applicable network services, cleans up temp dirs, etc.
        /// </summary>
        internal abstract int Shutdown();
    }
}

using Semver;

namespace SolbeTec.Plugins.PackageManager
{

    public interface IPackageHandler
    {
        /// <summary>
        /// Gets the JSON file path of the package to install.
        /// Package was already installed in the projects/.../packages folder. (for example, projects/MyProject.yyp.yyproj/packages/myPackage.vsn) <br />
        /// No verification is made to ensure that the package is valid (checked before moving to projects). <br />
        /// </summary>
        /// <param name="sourceInstallDir">The project install path.</param>
        /// <param name="scopedPackageName">The scoped package name (with @)</param>
        /// <returns>The path to the JSON file, or null if an error occurred.</returns>
        string GetInstalledPackageJsonFile(string sourceInstallDir, string scopedPackageName);

        /// <summary>
        /// Gets the dependencies of the packages in the specified directory.
        /// </summary>
        /// <param name="packagesInstallDir">The directory where the packages are installed.</param>
        /// <param name="packageNames">The names of the packages.</param>
        /// <returns>A collection of package dependencies.</returns>
        IReadOnlyList<GetInstalledDependencyResult> GetInstalledPackageDependencies(string packagesInstallDir, List<string> packageNames);

        /// <summary>
        /// Gets the dependency tree roots of the installed packages in the specified directory.
        /// </summary>
        /// <param name="_packagesInstallDir">The directory where the packages are installed.</param>
        /// <returns>A dictionary mapping dependency package names to their root packages.</returns>
        Dictionary<string, string> GetInstalledPackageDependencyTreeRoots(string _packagesInstallDir);


        /// <summary>
        /// Gets the active (installed) packages from the proxy or NPM.
        /// </summary>
        /// <param name="_packageRemote">The package remote to search for packages in</param>
        /// <param name="_packagesPath">The path to the packages directory</param>
        /// <param name="_username">The username (to authorize the package store).</param>
        /// <param name="_password">The password (to authorize the package store).</param>
        /// <param name="_gmToken">GameMaker token authentication</param>
        /// <param name="_deviceId">Device authentication</param>
        /// <returns>A collection of packages, or null if an error occurred.</returns>
        Task<IReadOnlyList<PackageInfo>> GetAvailablePackages(string _packageRemote, string _packagesPath, string _username, string _password, string _gmToken = null, string _deviceId = null);

        /// <summary>
        /// Gets the available versions of a package from the proxy or NPM.
        /// </summary>
        /// <param name="_packageRemote">The package remote to search for packages in</param>
        /// <param name="_packageName">The package name (scoped)</param>
        /// <param name="_username">The username (to authorize the package store).</param>
        /// <param name="_password">The password (to authorize the package store).</param>
        /// <param name="_gmToken">GameMaker token authentication</param>
        /// <param name="_deviceId">Device authentication</param>
        /// <returns>A collection of package versions.</returns>
        Task<IReadOnlyList<SemVersion>> GetPackageVersions(string _packageRemote, string _packageName, string _username, string _password, string _gmToken = null, string _deviceId = null);


        /// <summary>
        /// Get the available versions and metadata of a package from NPM or the proxy, 
        /// used for detailed package information in the UI.
        /// </summary>
        /// <param name="_packageRemote">The package remote to search for packages in</param>
        /// <param name="_packageName">The name of the package</param>
        /// <param name="_username">The authentication username (for NPM or the proxy)</param>
        /// <param name="_password">The authentication password (for NPM or the proxy)</param>
        /// <param name="_gmToken">GameMaker token authentication</param>
        /// <param name="_deviceId">Device authentication</param>
        /// <returns>The parsed request response</returns>
        Task<string> GetPackageVersionsInfo(string _packageRemote, string _packageName, string _username, string _password, string _gmToken = null, string _deviceId = null);


        /// <summary>
        /// Invoke the uninstall process for the specified package.
        /// </summary>
        /// <param name="_packageToUninstall">The package scoped name (with @)</param>
        /// <param name="_packagesInstallDir">The installation directory to uninstall from</param>
        /// <param name="removeDependencies">If true, removes dependencies no longer required by other packages</param>
        /// <returns>Return code of the uninstall operation (zero if everything was uninstalled without errors).</returns>
        int InvokeGMPMRunUninstallProcess(string _packageToUninstall, string _packagesInstallDir, bool removeDependencies);

        /// <summary>
        /// Gets the package metadata from the NPM or proxy.
        /// </summary>
        /// <param name="_packageRemote">The package remote to search for packages in</param>
        /// <param name="_packageName">The package name (scoped)</param>
        /// <param name="_version">The package version to get info about</param>
        /// <param name="_username">The username (to authorize the package store).</param>
        /// <param name="_password">The password (to authorize the package store).</param>
        /// <param name="_gmToken">GameMaker token authentication</param>
        /// <param name="_deviceId">Device authentication</param>
        /// <returns>The package metadata.</returns>
        Task<PackageInfo> GetPackageInfo(string _packageRemote, string _packageName, string _version, string _username, string _password, string _gmToken = null, string _deviceId = null);


        /// <summary>
        /// Downloads and installs the package in projects/.../packages
        /// (like a project packages folder: projects/MyProject.yyp.yyproj/packages). <br />
        /// Installing can mean downloading and unzipping, or moving the package. <br /> <br />
        /// 
        /// Does not perform any action after the package installation, like extracting the manifest, copying to specific folders, etc. <br />
        /// The package should appear in the project when "Update packages" is called. <br />
        /// </summary>
        /// <param name="_packageName">Package name.</param>
        /// <param name="_packageVersion">Package version.</param>
        /// <param name="_packagesInstallDir">The project install path.</param>
        /// <param name="_packageRemote">The package remote to search for packages in</param>
        /// <param name="_username">Username to use for authentication.</param>
        /// <param name="_password">Password to use for authentication.</param>
        /// <param name="_gmToken">GameMaker token authentication</param>
        /// <param name="_deviceId">Device authentication</param>
        /// <returns>The result of the installation.</returns>
        Task<PackageInstallResult> InstallPackage(PackageName _packageName, Semver.SemVersion _packageVersion, string _packagesInstallDir, string _packageRemote, string _username, string _password, string _gmToken = null, string _deviceId = null);

    }
}

/*
 * Declares the package-manager preferences. Each property is bound through its Prefs attribute to
 * an id under the "machine.PackageMan." prefix and has a default value. When the install directory
 * is empty at construction, it is filled with a per-user folder whose name depends on the IDE
 * build type. PackageSourceStrings builds the choice list for the default-source preference from
 * PackageMan.PackageSources, with the preferred source first.
 */
using System.IO;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.Plugins.Attributes;

namespace SolbeTec.Plugins.PackageManager {
    public class PackageManagerPrefs {
        public const string PMPredIdPrefix = "machine.PackageMan.";
        public const string PackagesInstallPathId = "machine.PackageMan.packagesInstallPath";
        public const string PackagesRemoteId = "machine.PackageMan.packagesRemote";
        public const string PackagesRemoteSearchPath = "machine.PackageMan.packagesRemoteSearchPath";
        public const string DefaultSourcePreference = "machine.PackageMan.DefaultSource";
        public const string RegistryConfigUrlId = "machine.PackageMan.RegistryConfigUrl";

        [Prefs(PackagesInstallPathId, 3, "Packages Install Directory", "packageman_packageInstallDir", ePrefType.FolderSelection, "selectFolder")]
        public string packagesInstallDir { get; set; } = "";

        [Prefs(PackagesRemoteId, 5, "Registry", "packageman_defaultRemote", ePrefType.Text)]
        public string packageRemote { get; set; } = "http://registry.example/";

        [Prefs(PackagesRemoteSearchPath, 5, "Registry", "packageman_defaultRemoteSearchPath", ePrefType.Text)]
        public string packageRemoteSearchPath { get; set; } = "-/verdaccio/data/packages";

        [Prefs(DefaultSourcePreference, 12, "Default Package Source to open", "packageman_defaultPackageSource", ePrefType.DefaultSources, typeof(PackageSourceStrings))]
        public string defaultSource { get; set; } = "GM Tools";

        [Prefs(RegistryConfigUrlId, 6, "Registry Config", "packageman_registryConfigUrl", ePrefType.Text)]
        public string registryConfigUrl { get; set; } = "";

        public PackageManagerPrefs()
        {
            // Property initializers run before this body, so a new instance always sees the empty
            // default here and gets the build-specific folder.
            if (string.IsNullOrEmpty(packagesInstallDir))
            {
                packagesInstallDir = GetIDEVersionPackageInstallDirectory();
            }
        }

        private static string GetIDEVersionPackageInstallDirectory()
        {
            // The base folder is the user profile (SpecialFolder.UserProfile), whatever the
            // variable name suggests.
            string appDataLocal = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            IDE.eBuildType eBuildType = IDE.GetIDEBuildType();
            string suffix = (eBuildType == IDE.eBuildType.eBuildType_GM) ? "" :
                            (eBuildType == IDE.eBuildType.eBuildType_LTS) ? "-lts" :
                            (eBuildType == IDE.eBuildType.eBuildType_Beta) ? "-beta" :
                            (eBuildType == IDE.eBuildType.eBuildType_Dev) ? "-dev" :
                            "-dev"; // Default to "-dev" if no match is found
            // Example: a Beta build gives "gmpm-beta" under the profile folder, an LTS build gives
            // "gmpm-lts", and the plain build type gives "gmpm".
            var packageDirectoryName = $"gmpm{suffix}";

            var defaultDir = Path.Combine(appDataLocal, packageDirectoryName);
            return defaultDir;
        }
    }

    public class PackageSourceStrings
    {
        /// <summary>
        /// Rebuilt on every read, so the list follows the current contents of
        /// PackageMan.PackageSources.
        /// </summary>
        public string[] StringArray => GetPackageSourceNames();

        private string[] GetPackageSourceNames()
        {
            var sources = new List<string>();

            // The first source whose name equals the defaultSource preference's default is moved
            // to the front. Example: sources [A, that source, B] become [that source, A, B].
            var defaultSource = PackageMan.PackageSources.FirstOrDefault(source => source.Name == "GM Tools");
            if (defaultSource != null)
            {
                sources.Add(defaultSource.Name);
            }

            foreach (var source in PackageMan.PackageSources)
            {
                // Reference comparison skips only that one instance, so a second source with the
                // same name is still listed in its original position.
                if (source != defaultSource)
                {
                    sources.Add(source.Name);
                }
            }
            return sources.ToArray();
        }
    }

}

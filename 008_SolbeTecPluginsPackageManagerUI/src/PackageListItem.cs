/*
 * Holds one row of the package list: the package's source, the package info kept as its latest,
 * and the installed copy if there is one.
 */
using SolbeTec.Plugins.PackageManager;

namespace SolbeTec.Plugins.PackageManagerUI
{
    public class PackageListItem
    {
        public PackageSource PackageSource { get; }
        public PackageInfo LatestPackage { get; set; }
        public InstalledPackage InstalledPackage { get; set; }

        public PackageListItem(PackageSource packageSource, PackageInfo latestPackage, InstalledPackage installedPackage = null)
        {
            PackageSource = packageSource;
            LatestPackage = latestPackage;
            // InstalledPackage stays null unless the caller passes or later sets one.
            InstalledPackage = installedPackage;
        }
    }
}

using System;
using SolbeTec.Core.Utils;

namespace SolbeTec.Packages
{
    /// <summary>
    /// The package manager's news for the parts of the IDE that don't reference it (the code editor's languages):
    /// where packages are installed, raised when the package manager has set up its sources (with the install folder)
    /// and when a package install completed (with the install folder and the source's subfolder).
    /// </summary>
    public static class PackageManagerEvents
    {
        public static string InstallDir { get; set; }

        public static WeakEvent<Action<string>> OnPackageManagerInitialised { get; } = new WeakEvent<Action<string>>();

        public static WeakEvent<Action<string, string>> OnPackageManagerInstallComplete { get; } = new WeakEvent<Action<string, string>>();
    }
}

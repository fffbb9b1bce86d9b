using System;
using SolbeTec.Core.Utils;

namespace SolbeTec
{
    /// <summary>
    /// The package manager's events: its install folder once it is initialised, and each install; the code
    /// editor looks for languages and language servers in the packages.
    /// </summary>
    public static class PackageManagerEvents
    {
        public static string InstallDir { get; set; }

        public static WeakEvent<Action<string>> OnPackageManagerInitialised { get; } = new WeakEvent<Action<string>>();

        public static WeakEvent<Action<string, string>> OnPackageManagerInstallComplete { get; } = new WeakEvent<Action<string, string>>();
    }
}

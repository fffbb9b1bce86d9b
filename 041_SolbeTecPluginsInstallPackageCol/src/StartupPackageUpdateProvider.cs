/*
 * Builds the list of packages to update automatically at startup from a JSON file of package
 * dependencies. Entries are kept only if their platform flags include the current OS, and each
 * kept name has its "{$...}" macros expanded before being parsed into a PackageName. Every
 * failure, whether a missing file, an unexpected shape or an exception, ends in an empty list, so
 * startup continues without these packages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using GMSCJsonLibrary;
using GMSCJsonTree;
using SolbeTec.Core.Utils;
using SolbeTec.Plugins.PackageManager;

namespace SolbeTec.Plugins.InstallPackageCollection;

/// <summary>
/// Provides a list of packages that should be installed at startup, loaded from a file
/// </summary>
/// <param name="autoUpdateFile"></param>
public class StartupPackageUpdateProvider(string autoUpdateFile) : IAutomaticPackageUpdateProvider
{
    private string AutoUpdateFile { get; } = autoUpdateFile;

    public IReadOnlyList<PackageToUpdateAutomatically> GetAutomaticPackageUpdates()
    {
        // The file is read and filtered again on every call; each dependency keeps its version,
        // and only its scoped name passes through macro expansion.
        return LoadStartupPackageNamesFromFile(AutoUpdateFile).Select(ConvertDependencyToPackageUpdate).ToList();
    }

    /// <summary>
    /// Load a json file with an array of package names in a list - useful for listing packages that
    /// should be preinstalled. Format:
    /// \\{
    /// "Packages": [
    ///   "ZenlaRel.jsdt > 2",
    ///   "ZenlaRel.Assets.LaunchScreen.Default > {$TARGET}"
    /// ]
    /// \\}
    /// </summary>
    private static IReadOnlyList<PackageDependency> LoadStartupPackageNamesFromFile(string file)
    {
        if (!File.Exists(file))
        {
            // A missing file yields no packages, and nothing is logged.
            return new List<PackageDependency>();
        }

        try
        {
            if (GMSCJsonReader.ParseToDynamicTree(file) is not GMSCJsonTree.GMRecord root)
            {
                return new List<PackageDependency>();
            }

            var packageFile = PackageFile.TryFromGmRecord(root);

            if (packageFile is null)
            {
                return new List<PackageDependency>();
            }

            // Only the dependency part of each entry that passes the platform check is kept.
            return packageFile.Packages
                .Where(package => ShouldPackageBeInstalled(package, (int)global::Core.CoreOS.System.Platform.OSType))
                .Select(package => package.Package)
                .ToList();
        }
        catch (Exception ex)
        {
            // Parse failures are logged and swallowed, so the caller sees an empty list, not an
            // exception.
            Log.WriteLine(eLog.Error, $"Error loading list of startup packages - {ex.Message}");
            return new List<PackageDependency>();
        }
    }

    internal static bool ShouldPackageBeInstalled(PackageEntry package, int osType)
    {
        // Only preinstall packages that support this platform

        Platforms platform = osType switch
        {
            0 => Platforms.Windows,
            1 => Platforms.MacOs,
            2 => Platforms.Linux,
            _ => Platforms.None
        };

        // The current platform's flag must be set on the entry. For example, Windows|Linux passes
        // for osType 2 (Linux) but fails for osType 1 (MacOs).
        return (package.Platforms & platform) == platform;
    }

    /// <summary>
    /// We support {$TARGET}. This also replaces any other macros
    /// </summary>
    private static string ReplaceMacrosInString(string value)
    {
        var startingPos = value.IndexOf("{$", System.StringComparison.InvariantCulture);
        while (startingPos != -1)
        {
            var endingPos = value.IndexOf("}", startingPos, System.StringComparison.InvariantCulture);

            if (endingPos == -1)
            {
                // An unterminated "{$" ends expansion, and the string is returned as it stands.
                return value;
            }

            // The macro name lies between "{$" and "}", so "{$TARGET}" gives "TARGET".
            var macro = value.Substring(startingPos + 2, endingPos - startingPos - 2);

            if (!Macros.TryGetValue(macro, out var newValue) || string.IsNullOrEmpty(newValue))
            {
                // Unknown macros, or ones with an empty value, stay in the text; the search
                // resumes at their closing brace.
                startingPos = value.IndexOf("{$", endingPos, System.StringComparison.InvariantCulture);
                continue;
            }

            var oldLength = value.Length;
            value = value.Remove(startingPos, endingPos - startingPos + 1);
            value = value.Insert(startingPos, newValue);

            var sizeChange = value.Length - oldLength;

            // The position is shifted by the net length change. Replacing the 9-character
            // "{$TARGET}" with "linux-x64" gives 0, and the clamp keeps the next search start
            // within the string.
            startingPos += sizeChange;
            startingPos = Math.Clamp(startingPos, 0, value.Length);

            startingPos = value.IndexOf("{$", startingPos, System.StringComparison.InvariantCulture);
        }

        return value;
    }

    private static PackageToUpdateAutomatically ConvertDependencyToPackageUpdate(PackageDependency dependency)
    {
        return new PackageToUpdateAutomatically(PackageName.Parse(ReplaceMacrosInString(dependency.Name.ScopedName)), dependency.Version);
    }

    /// <summary>
    /// TARGET expands to the .NET runtime identifier of the running process.
    /// </summary>
    private static IReadOnlyDictionary<string, string> Macros { get; } = new Dictionary<string, string>
    {
        { "TARGET", RuntimeInformation.RuntimeIdentifier }
    };
}

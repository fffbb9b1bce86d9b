/*
 * Loads the startup package list from a JSON file, keeps the entries for the current operating
 * system, and installs each dependency that is not already installed. Loading happens
 * synchronously in GetPackagesToFindOnStartup. InstallStartupPackages then does all matching,
 * version lookup and installation on one background task, one dependency after another. Dependency
 * names may contain {$NAME} macros, which are expanded from Macros before being compared with the
 * package manager's known packages. Failures are logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using global::Core.CoreOS;
using global::Core.CoreOS.System;
using GMSCJsonLibrary;
using GMSCJsonTree;
using Semver;
using SolbeTec.Core.Utils;
using SolbeTec.Plugins.PackageManager;
using eLog = SolbeTec.Core.Utils.eLog;

namespace SolbeTec.Plugins.InstallPackageCollection;

public static class StartupPackages
{
    /// <summary>
    /// A relative path, so it resolves against the process's current working directory.
    /// </summary>
    public const string StartupPackageFile = "./startup_packages.json";

    public static IReadOnlyList<PackageDependency> GetPackagesToFindOnStartup()
    {
        return LoadStartupPackageNamesFromFile(StartupPackageFile);
    }

    public static void InstallStartupPackages(IReadOnlyList<PackageDependency> dependencies)
    {
        // The task is not awaited, so the caller returns at once, and an exception escaping the
        // loop is not observed by the caller.
        _ = Task.Run(() =>
        {
            var knownPackages = PackageMan.GetAllKnownPackages().ToList();
            foreach (var dependency in dependencies)
            {
                //check if package is already installed before querying every package
                var possibilities = knownPackages.Where(package => string.Equals(package.PackageName.ScopedName, dependency.Name.ScopedName.ReplaceMacrosInString(), StringComparison.Ordinal)).ToList();
                // A dependency counts as present if any package with the same scoped name is
                // installed, whatever its version; the range is not checked here.
                var alreadyInstalled = possibilities.Any(package => package.IsInstalled);

                if (!alreadyInstalled)
                {
                    try
                    {
                        // TryInstallPackage does all its work synchronously before returning a
                        // completed task, so exceptions it throws reach this catch and later
                        // dependencies are still tried.
                        _ = TryInstallPackage(dependency, possibilities).ConfigureAwait(false);
                    }
                    catch (Exception exception)
                    {
                        Log.WriteLine(eLog.Error, $"Failed installing startup package {dependency.Name} - {exception.Message}");
                    }
                }
            }
        });
    }

    /// <summary>
    /// Fetches the available versions of each candidate, blocking on each result, then drops
    /// prereleases, orders the rest from highest precedence down and takes the first that lies
    /// inside the range. For versions 1.2.0, 2.0.0-beta and 1.5.0 with range ^1.0, it installs
    /// 1.5.0.
    /// </summary>
    private static Task TryInstallPackage(PackageDependency dependency, IEnumerable<PackageInfo> knownPackages)
    {
        var packages = knownPackages.Select(package =>
        {
            var versions = PackageMan.GetAvailablePackageVersions(package.PackageSource, package).Result;
            return (package, versions);
        }).SelectMany(p => p.versions, (p, version) => (p.package, version))
           .Where(p => !p.version.IsPrerelease)
           .OrderByDescending(p => p.version, SemVersion.PrecedenceComparer)
           .Where(p => dependency.Version.Contains(p.version))
           .FirstOrDefault();

        // When nothing matches, FirstOrDefault yields the default tuple, whose package is null.
        if (packages.package == null)
        {
            Log.WriteLine(eLog.Error, $"No package could be found for startup dependency {dependency.Name}");
            return Task.CompletedTask;
        }
            
        // Blocks until the install finishes; a failed result is logged, not thrown.
        var installResult = PackageMan.InstallPackageVersion(packages.package.PackageSource, packages.package, packages.version).Result;
        if (!installResult.Success)
        {
            Log.WriteLine(eLog.Error, $"Failed installing startup package {dependency.Name} - {installResult}");
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// A missing file or a file that does not parse to the expected record gives an empty list, and
    /// exceptions while reading are logged and also give an empty list.
    /// </summary>
    private static IReadOnlyList<PackageDependency> LoadStartupPackageNamesFromFile(string file)
    {
        if (!File.Exists(file))
        {
            return new List<PackageDependency>();
        }

        var dependencies = new List<PackageDependency>();
        try
        {
            if (GMSCJsonReader.ParseToDynamicTree(StartupPackageFile) is not GMRecord record)
            {
                return dependencies;
            }

            var packageFile = PackageFile.TryFromGmRecord(record);
            if (packageFile == null)
            {
                return dependencies;
            }

            return packageFile.Packages.Where(package => IsSupportedOnCurrentPlatform(package, Platform.OSType)).Select(package => package.Package).ToList();
        }

        catch (Exception exception)
        {
            Log.WriteLine(eLog.Error, "Error loading list of startup packages - " + exception.Message);
            return new List<PackageDependency>();
        }

        // Maps the OS to a single flag and requires the entry to include it: Windows | Linux (3)
        // on macOS gives 3 & 4 = 0 ≠ 4, so the entry is excluded. On an unrecognised OS the flag
        // is None, and every entry passes.
        static bool IsSupportedOnCurrentPlatform(PackageEntry package, OSType osType)
        {
            var currentPlatform = osType switch
            {
                OSType.Windows => Platforms.Windows,
                OSType.Mac => Platforms.MacOs,
                OSType.Linux => Platforms.Linux,
                _ => Platforms.None
            };

            return (package.Platforms & currentPlatform) == currentPlatform;
        }
    }
    
    /// <summary>
    /// Replaces each {$NAME} whose NAME has a non-empty value in Macros and leaves other macros
    /// unchanged. It stops at a "{$" with no closing brace. With runtime identifier linux-x64,
    /// "pkg-{$TARGET}" becomes "pkg-linux-x64".
    /// </summary>
    public static string ReplaceMacrosInString(this string value)
    {
        var nextStart = value.IndexOf("{$", StringComparison.InvariantCulture);
        while (nextStart != -1)
        {
            var endIdx = value.IndexOf("}", nextStart, StringComparison.InvariantCulture);
            if (endIdx == -1)
            {
                return value;
            }

            var inner = value.Substring(nextStart + 2, endIdx - nextStart - 2);
            if (!Macros.TryGetValue(inner, out string replace) || string.IsNullOrEmpty(replace))
            {
                // Resumes the search after this macro's closing brace, so the unknown macro stays
                // as written.
                nextStart = value.IndexOf("{$", endIdx, StringComparison.InvariantCulture);
                continue;
            }

            var length = value.Length;
            value = value.Remove(nextStart, endIdx - nextStart + 1);
            value = value.Insert(nextStart, replace);
            // Shifts the resume point by the change in length and clamps it to the string's
            // bounds, so IndexOf never gets an out-of-range start. Replacing "{$TARGET}" (9 chars)
            // at index 0 with "x" gives -8, which is clamped to 0.
            var lengthDiff = value.Length - length;
            nextStart += lengthDiff;
            nextStart = Math.Clamp(nextStart, 0, value.Length); 
            nextStart = value.IndexOf("{$", nextStart, StringComparison.InvariantCulture);
        }

        return value;
    }
    /// <summary>
    /// TARGET expands to the .NET runtime identifier of the running process, such as win-x64.
    /// </summary>
    public static IReadOnlyDictionary<string, string> Macros { get; } = new Dictionary<string, string>
    {
        { "TARGET", RuntimeInformation.RuntimeIdentifier } 
    };
}

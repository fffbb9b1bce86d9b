using Semver;
using SolbeTec.Core.Utils;

namespace SolbeTec.Plugins.PackageManager;

/// <summary>
/// The IDE's version against a package's range of IDE versions (an npm range, e.g. "&gt;=2024.1.0").
/// </summary>
public static class SemanticVersioning
{
    public static bool IsIDEVersionInRange(string versionRange)
    {
        if (!SemVersionRange.TryParseNpm(versionRange, out var range))
        {
            Log.WriteLine(eLog.Error, "Invalid IDE version range in package: " + versionRange);
            return false;
        }

        var version = IDE.IDEVersion;
        return range.Contains(new SemVersion(version.Major, version.Minor, version.Build));
    }
}

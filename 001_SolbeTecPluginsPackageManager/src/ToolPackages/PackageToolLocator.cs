/*
 * Exposes a plugin command that returns the path of the executable shipped in an installed tool
 * package. It looks up the highest installed version of the named package. It prefers the tool
 * path from the package's own config, but only when that file exists. Otherwise it falls back to
 * fixed per-package locations. An empty string means no path was found.
 */
using System.IO;
using Core.CoreOS;
using CorePlugins.Attributes;
using SolbeTec.KeyboardShortcuts;

namespace SolbeTec.Plugins.PackageManager.ToolPackages;

[Module("PackageToolLocator", "")]
public class PackageToolLocator : IProvideIDE
{
    [PluginFunction("yy_get_package_toolpath", "get_package_toolpath", "", "command")]
    public static string FindToolPath(string packageName)
    {
        // Only the highest installed version is considered.
        var package = PackageMan.FindHighestVersionInstalledPackage(PackageName.Parse(packageName));
        if (package is null)
        {
            return string.Empty;
        }
        
        var toolPath = package.GmPackageConfig?.Tool?.Path ?? string.Empty;
        var packageDir = Path.GetDirectoryName(package.Path);
        if (string.IsNullOrEmpty(packageDir))
        {
            return string.Empty;
        }

        if (!string.IsNullOrEmpty(toolPath))
        {
            // The configured path is taken relative to the directory that holds package.Path.
            toolPath = Path.Combine(packageDir, toolPath);
            if (Path.Exists(toolPath))
            {
                return toolPath;
            }
        }
        
        // Nothing in the gmpackage tells us where the tool should be, so
        // fall back to hardcoded locations based on the PackageName, InstallRoot and OS.
        if (packageName.StartsWith("@gm-tools/project-tool"))
        {
            // This is a prefix match, so any name starting with this text gets the project-tool
            // layout; unlike the configured path, the fallback paths are returned without checking
            // that they exist.
            return GetHardcodedProjectToolPath(packageDir);
        }

        if (packageName == "@gm-tools/IDE-Updater-Windows")
        {
            return Path.Combine(packageDir, "WindowsAutoUpdater.exe");
        }

        return string.Empty;
    }

    private static string GetHardcodedProjectToolPath(string installRoot)
    {
        // On an unknown OS the binary is empty, and Path.Combine then returns installRoot itself.
        string binary = global::Core.CoreOS.System.Platform.OSType switch
        {
            OSType.Windows => "ProjectTool.exe",
            OSType.Linux => "ProjectTool",
            OSType.Mac => "Contents/MacOS/ProjectTool",
            _ => "",
        };

        return Path.Combine(installRoot, binary);
    }

    public void Dispose()
    {
        
    }

    public void Initialise(ModulePackage _ide)
    {
        
    }

    public ModulePackage Package { get; }
}

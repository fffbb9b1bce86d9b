using System.IO;
using System.Runtime.InteropServices;
using Core.CoreOS;
using CorePlugins.Attributes;
using SolbeTec.IDE;
using SolbeTec.KeyboardShortcuts;
using CoreOSSystem = Core.CoreOS.System;

namespace SolbeTec.Plugins.PackageManager.ToolPackages;

/// This plugin module contains a plugin function to get the location to any of our installed packages tools
/// meaning we can discover where they are, and calls tools if they are installed for various reasons.
[Module("PackageToolLocator", "")]
public class PackageToolLocator : IProvideIDE
{
    /// <summary>
    /// Returns an empty string, never null, whenever no tool path can be found.
    /// </summary>
    [PluginFunction("yy_get_package_toolpath", "get_package_toolpath")]
    public static string FindToolPath(string packageName)
    {
        // Only the highest installed version is considered, even when older versions are
        // installed.
        var pkg = PackageMan.FindHighestVersionInstalledPackage(PackageName.Parse(packageName));
        if (pkg == null)
        {
            return string.Empty;
        }
        
        // Tools can have a specified path in the gmPackage.config - least risk path
        var toolRelativePath = pkg.GmPackageConfig?.Tool?.Path ?? string.Empty;
        var packageJsonFolder = Path.GetDirectoryName(pkg.Path);
        // The package's Path is a file whose folder is the install root; with no folder there is
        // nowhere to resolve tools from.
        if (string.IsNullOrEmpty(packageJsonFolder))
        {
            return string.Empty;
        }
        
        // A configured path is used only if it exists; otherwise the lookup falls through to the
        // name-based rules below.
        if (!string.IsNullOrEmpty(toolRelativePath))
        {
            toolRelativePath = Path.Combine(packageJsonFolder, toolRelativePath);
            if (Path.Exists(toolRelativePath))
            {
                return toolRelativePath;
            }
        }

        // Tools that don't specify a path - these are the ones for the more recent packages,
        // so I don't think we need to worry about versioning too much for them.
        if (packageName.StartsWith("@gm-tools/project-tool"))
        {
            return GetHardcodedProjectToolPath(packageJsonFolder);
        }

        if (packageName == "@gm-tools/IDE-Updater-Windows")
        {
            return Path.Combine(packageJsonFolder, "WindowsAutoUpdater.exe");
        }

        return string.Empty;
    }

    private static string GetHardcodedProjectToolPath(string installRoot)
    {
        // On an unknown OS this returns the install root itself.
        var relative = CoreOSSystem.Platform.OSType switch
        {
            OSType.Windows => "ProjectTool.exe",
            OSType.Linux => "ProjectTool",
            OSType.Mac => "Contents/MacOS/ProjectTool",
            _ => ""
        };

        return Path.Combine(installRoot, relative);
    }

    public void Dispose() { }

    public void Initialise(ModulePackage _ide)
    {
    }

    public ModulePackage Package { get; }
}

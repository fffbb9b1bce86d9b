using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CorePlugins.Attributes;
using SolbeTec.Core.Utils;
using SolbeTec.Plugins.PackageManager;
using SolbeTec.Resources;

namespace SolbeTec.Plugins.MissingPrefabHandler
{
  /// <summary>
  /// The prefab libraries that come in packages (no file declares these commands; written from their callers in
  /// MissingPrefabHandling): a package's prefab files (.yymps), a prefab file extracted into a prefab folder as the
  /// library it holds (folder named as the file), the prefab files the IDE ships. A package installed through the
  /// package manager has its prefab files extracted into the central prefab folder, then the prefabs are refreshed.
  /// </summary>
  [Module("PrefabPackages", "")]
  public class PrefabPackages : IProvideIDE, IDisposable
  {
    [PluginFunction("FindPrefabFilesInPackage", "", "", "function", null)]
    public static IReadOnlyList<string> FindPrefabFilesInPackage(InstalledPackage package)
    {
      return package.GetFilesWithExtension(".yymps");
    }

    [PluginFunction("ExtractPrefabFileToPrefabFolder", "", "", "function", null)]
    public static void ExtractPrefabFileToPrefabFolder(string prefabFile, string prefabFolder)
    {
      string library = Path.Combine(prefabFolder, Path.GetFileNameWithoutExtension(prefabFile));
      string error = null;
      if (!ZipUtil.ExtractZipArchive(prefabFile, library, ref error))
        Log.WriteLine(eLog.Error, "Could not extract prefab library " + prefabFile + " - " + error);
    }

    /// <summary>The prefab files the IDE ships in its Prefabs/NAME folder (none when it has no such folder).</summary>
    [PluginFunction("GetBundledIDEPrefabs", "", "", "function", null)]
    public static IReadOnlyList<string> GetBundledIDEPrefabs(string name)
    {
      string folder = Path.Combine(AppContext.BaseDirectory, "Prefabs", name);
      return Directory.Exists(folder) ? Directory.GetFiles(folder, "*.yymps", SearchOption.AllDirectories) : new string[0];
    }

    private void OnPackageInstalled(UpdatePackagesResult result)
    {
      var installed = result.Success ? result.Package?.InstalledPackage : null;
      if (installed == null)
        return;
      var prefabFiles = FindPrefabFilesInPackage(installed);
      if (prefabFiles.Count == 0)
        return;
      foreach (string prefabFile in prefabFiles)
        ExtractPrefabFileToPrefabFolder(prefabFile, ProjectInfo.PrefabCentralPaths.EnvironmentPackagesFolderPath);
      Command.execute("refresh_prefabs");
    }

    public void Initialise(ModulePackage _ide)
    {
      PackageMan.OnPackageCompleteUpdate.DoEveryTime(OnPackageInstalled);
    }

    public void Dispose()
    {
      PackageMan.OnPackageCompleteUpdate.Remove(OnPackageInstalled);
    }
  }
}

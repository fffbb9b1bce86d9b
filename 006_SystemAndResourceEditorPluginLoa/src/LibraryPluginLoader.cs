/*
 * Handles plugins of type "library" by scanning every required assembly for IPlugin instances and
 * module containers. The scan results are cached per GmAssembly in a static dictionary that all
 * instances of this loader share. LoadPlugin does not pick an entry point, does not call
 * Initialise and keeps no list of loaded plugins; it only reports whether every required assembly
 * could be scanned. Plugin data is parsed as SystemData, and validation always passes.
 */
#region

using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;
using CorePlugins;
using CorePlugins.ErrorHandling;
using CorePlugins.ErrorHandling.Errors;
using CorePlugins.Loading.PluginLoaders;
using CorePlugins.PluginData;

#endregion

namespace SystemAndResourceEditorPluginLoader;

public class LibraryPluginLoader : IPluginLoader
{
  /// <summary>
  /// Stores one scan result, so a later load of the same GmAssembly skips reflection and reuses the
  /// same IPlugin instances.
  /// </summary>
  private class PluginAssemblyCacheEntry
  {
    internal GmAssembly GmAssembly { get; set; }
    internal Assembly Assembly { get; set; }
    internal List<IPlugin> FoundPlugins { get; set; }
    internal List<PluginCommandContainer> FoundModuleContainers { get; set; }
  }

  /// <summary>
  /// Static, so the cache lives as long as the process and is shared by every LibraryPluginLoader.
  /// Lookups depend on how GmAssembly implements equality.
  /// </summary>
  private static Dictionary<GmAssembly, PluginAssemblyCacheEntry> AssemblyCache { get; } = new();

  public string SupportedPluginType => "library";

  public bool IsPluginDataValid(GmPlugin plugin, IPluginData pluginData)
  {
    return true;
  }

  public bool TryParsePluginData(JsonDocument json, out IPluginData? data)
  {
    return SystemData.TryFromJsonDocument(json, out data);
  }

  /// <summary>
  /// Stops at the first assembly that fails and returns false; assemblies before it stay cached. A
  /// plugin with no required assemblies returns true.
  /// </summary>
  public bool LoadPlugin(GmPlugin plugin)
  {
    var allAssemblies = new List<GmAssembly>();
    var allPlugins = new List<IPlugin>();
    var allModuleContainers = new List<PluginCommandContainer>();

    foreach (var gmAssembly in plugin.RequiredAssemblies)
      if (LoadPluginAssembly(
            gmAssembly,
            out var foundPlugins,
            out var foundModuleContainers))
      {
        // Add everything to list
        allPlugins.AddRange(foundPlugins);
        allModuleContainers.AddRange(foundModuleContainers);

        allAssemblies.Add(gmAssembly);
        continue;
      }
      else
      {
        // plugin loading failed
        return false;
      }

    return true;
  }


  /// <summary>
  /// An empty scan result, including one caused by a queued reflection error, is still cached and
  /// reported as success. Dictionary.Add would throw on a duplicate key, but it is reached only
  /// after TryGetValue misses.
  /// </summary>
  private static bool LoadPluginAssembly(
    GmAssembly gmAssembly,
    out List<IPlugin> foundPlugins,
    out List<PluginCommandContainer> foundModuleContainers)
  {
    foundPlugins = new();
    foundModuleContainers = new();

    foundModuleContainers = new();
    // Check cache
    if (AssemblyCache.TryGetValue(gmAssembly, out var entry))
    {
      foundPlugins = entry.FoundPlugins;
      // On a cache hit, the cached Assembly is written back onto the GmAssembly, so the caller
      // ends up holding the assembly that was scanned.
      gmAssembly.Assembly = entry.Assembly;
      foundModuleContainers = entry.FoundModuleContainers;
      return true;
    }

    var assembly = gmAssembly.Assembly;

    // A GmAssembly with no loaded Assembly fails without adding a cache entry, so a later call
    // tries again.
    if (assembly == null)
    {
      return false;
    }

    foundPlugins = IPluginAssemblyHandling.FindIPluginsInAssembly(assembly);

    foundModuleContainers =
      IPluginAssemblyHandling.FindIModuleContainersInAssembly(assembly);

    // Could also check if already in cache just to make sure, but shouldn't be necessary
    AssemblyCache.Add(gmAssembly,
      new PluginAssemblyCacheEntry
      {
        Assembly = assembly,
        FoundPlugins = foundPlugins,
        FoundModuleContainers = foundModuleContainers,
        GmAssembly = gmAssembly
      });

    return true;
  }

  /// <summary>
  /// Keeps no per-plugin state, so there is nothing to remove. Cache entries from earlier loads
  /// stay in place.
  /// </summary>
  public void UnloadPlugin(GmPlugin plugin)
  {
  }
}

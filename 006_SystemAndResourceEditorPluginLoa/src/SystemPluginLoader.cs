/*
 * Loads "system" plugins the same way ResourceEditorPluginLoader loads editors. It scans the
 * required assemblies through its own static cache and requires exactly one IPlugin named after
 * the plugin. It then initialises that plugin, wraps it in a ResourceEditor stored in Systems and
 * raises OnSystemLoaded. The difference is the feature flag: a plugin whose FeatureFlag names a
 * disabled feature still counts as loaded but is never initialised or registered. UnloadPlugin
 * clears this loader's cache entries for the plugin's assemblies and removes the system if one was
 * registered. Failures are queued on CorePlugins.ErrorQueue and reported by returning false.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using CorePlugins;
using CorePlugins.ErrorHandling;
using CorePlugins.ErrorHandling.Errors;
using CorePlugins.Loading.PluginLoaders;
using CorePlugins.PluginData;

#endregion

namespace SystemAndResourceEditorPluginLoader;

public class SystemPluginLoader : IPluginLoader
{
  public SystemPluginLoader()
  {
    Systems = new();
  }

  /// <summary>
  /// Systems reuse the ResourceEditor type, so equality is again decided by the wrapped GmPlugin.
  /// </summary>
  public List<ResourceEditor> Systems = new();
  /// <summary>
  /// This cache is separate from the caches of the other loaders. The same GmAssembly loaded by two
  /// loaders is scanned once by each, which gives separate IPlugin instances.
  /// </summary>
  private static Dictionary<GmAssembly, PluginAssemblyCacheEntry> AssemblyCache { get; } = new();
  /// <summary>
  /// Both events use the delegate type declared on ResourceEditorPluginLoader.
  /// </summary>
  public event ResourceEditorPluginLoader.ResourceEditorEvent OnSystemLoaded;
  public event ResourceEditorPluginLoader.ResourceEditorEvent OnSystemUnloaded;

  public string SupportedPluginType => "system";


  public bool IsPluginDataValid(GmPlugin plugin, IPluginData pluginData)
  {
    return true;
  }

  public bool TryParsePluginData(JsonDocument json, out IPluginData? data)
  {
    return SystemData.TryFromJsonDocument(json, out data);
  }

  /// <summary>
  /// Returns false on the first assembly that fails, or when the number of name matches is not
  /// exactly one. A plugin that passes those checks but whose feature is disabled still returns
  /// true.
  /// </summary>
  public bool LoadPlugin(GmPlugin plugin)
  {
    var allAssemblies = new List<GmAssembly>();
    var allPlugins = new List<IPlugin>();
    var allCommands = new List<PluginCommand>();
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

    // Restrict to only plugin that matches file name
    allPlugins = allPlugins.Where(p => p.Name == plugin.Name).ToList();

    // If not exactly one ERROR
    if (allPlugins.Count() != 1)
    {
      // Example: if both required assemblies expose an IPlugin named after the plugin, the count
      // is 2, so this error is queued and false is returned.
      var nameMatchError = new IPluginNameMatchError(plugin, allPlugins);
      CorePlugins.CorePlugins.ErrorQueue.Enqueue(nameMatchError);

      return false;
    }

    var pluginInterface = allPlugins[0];

    // If plugin has a feature flag, check if it's enabled; otherwise, add it
    var featureFlag = pluginInterface.FeatureFlag;
    // Example: a null or empty FeatureFlag, or an enabled one, lets loading continue. A flag
    // naming a disabled feature returns true before Initialise runs and before anything is added
    // to Systems.
    if (!string.IsNullOrEmpty(featureFlag) && !CorePlugins.CorePlugins.IsFeatureEnabled(featureFlag))
    {
      // Flag found, but feature disabled; continue with no UI
      return true;
    }

    // Runs only after the feature check. On a load served from the cache, this calls Initialise
    // again on the same instance.
    pluginInterface.Initialise(out var commands);


    var pluginCommands = new List<PluginCommand>();
    commands.ForEach(f =>
    {
      pluginCommands.Add(new PluginCommand
      {
        Function = f
      });
    });

    // Module containers from every required assembly are attached to the system, not only those
    // from the assembly holding the entry point.
    var systemPlugin = new ResourceEditor(plugin, pluginInterface, pluginCommands, allModuleContainers);
    Systems.Add(systemPlugin);
    OnSystemLoaded?.Invoke(systemPlugin);
    return true;
  }


  /// <summary>
  /// Same flow as the resource editor loader: cache hit, null Assembly check, scan, rejection of an
  /// empty plugin list, then the cache entry is added.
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
      gmAssembly.Assembly = entry.Assembly;
      foundModuleContainers = entry.FoundModuleContainers;
      return true;
    }

    var assembly = gmAssembly.Assembly;

    if (assembly == null)
    {
      return false;
    }

    // Load plugins from assembly
    foundPlugins = IPluginAssemblyHandling.FindIPluginsInAssembly(assembly);

    // No plugins found in assembly is a problem
    if (foundPlugins.Count == 0)
    {
      // Nothing is cached on this path, so a later load scans the assembly again.
      var error = new NoIPluginFoundInAssemblyError(gmAssembly);

      CorePlugins.CorePlugins.ErrorQueue.Enqueue(error);
      return false;
    }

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

  private class PluginAssemblyCacheEntry
  {
    internal GmAssembly GmAssembly { get; set; }
    internal Assembly Assembly { get; set; }
    internal List<IPlugin> FoundPlugins { get; set; }
    internal List<PluginCommandContainer> FoundModuleContainers { get; set; }
  }

  /// <summary>
  /// A plugin skipped because of its feature flag has no entry in Systems. For such a plugin, only
  /// its cache entries are cleared and no event is raised.
  /// </summary>
  public void UnloadPlugin(GmPlugin plugin)
  {
    var system = Systems.FirstOrDefault(re => re.Plugin.Equals(plugin));

    // Clear any cache entries
    foreach (var gmAssembly in plugin.RequiredAssemblies)
    {
      AssemblyCache.Remove(gmAssembly);
    }

    if (system == null)
    {
      return;
    }

    Systems.Remove(system);
    OnSystemUnloaded?.Invoke(system);
  }

  // Unused Data structure, but might need in the future
  internal class ResourceEditorData
  {
    /// <summary>
    /// Each Editable holds a resource type and a minimum and maximum version as strings, all
    /// defaulting to empty.
    /// </summary>
    internal List<Editable> editable = new();

    internal class Editable
    {
      internal string ResourceType { get; init; } = "";
      internal string MinVersion { get; init; } = "";
      internal string MaxVersion { get; init; } = "";
    }
  }
}

/*
 * Defines ResourceEditor, which wraps a loaded plugin together with its entry point and commands,
 * along with the command types and the loader for "resource editor" plugins. LoadPlugin scans
 * every required assembly through a static cache and requires exactly one IPlugin whose Name
 * equals the plugin's Name. It calls that plugin's Initialise, wraps the returned functions and
 * all module containers in a ResourceEditor, adds it to ResourceEditors and raises
 * OnResourceEditorLoaded. Failures are queued on CorePlugins.ErrorQueue and reported by returning
 * false. UnloadPlugin clears the cache entries for the plugin's assemblies, then removes the
 * editor and announces its removal.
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

/// <summary>
/// Equality and the hash both depend only on Plugin, so two editors built from equal GmPlugins
/// count as the same in lists and dictionaries.
/// </summary>
public class ResourceEditor : IEquatable<ResourceEditor>
{
  public ResourceEditor(GmPlugin resourcePlugin, IPlugin entryPoint,
    List<PluginCommand> pluginCommands, List<PluginCommandContainer> pluginCommandContainers)
  {
    Plugin = resourcePlugin;
    PluginInterface = entryPoint;
    PluginCommands = pluginCommands;
    PluginCommandContainers = pluginCommandContainers;
  }

  public GmPlugin Plugin { get; init; }
  /// <summary>
  /// Uses the localised name when one is set, and falls back to Name when it is null.
  /// </summary>
  public string Name => Plugin.LocalisedName ?? Plugin.Name;

  public IPlugin PluginInterface { get; set; }
  public List<PluginCommand> PluginCommands { get; set; }
  public List<PluginCommandContainer> PluginCommandContainers { get; set; }

  public bool Equals(ResourceEditor? other)
  {
    if (other is null)
      return false;

    return Plugin.Equals(other.Plugin);
  }

  public override bool Equals(object? obj)
  {
    if (obj is not ResourceEditor other)
      return false;

    return Equals(other);
  }

  public override int GetHashCode()
  {
    return Plugin.GetHashCode();
  }
}

/// <summary>
/// Groups the commands of one Module-attributed type. Equality compares the full name of
/// ModuleType.
/// </summary>
public class PluginCommandContainer : IEquatable<PluginCommandContainer>
{
  /// <summary>
  /// The internal init means only code in this assembly, such as FindIModuleContainersInAssembly,
  /// can set these properties.
  /// </summary>
  public CorePlugins.Attributes.Module? ModuleAttribute { get; internal init; }
  public Type ModuleType { get; internal init; }
  public List<PluginCommand> Commands { get; set; } = new();

  public bool Equals(PluginCommandContainer? other)
  {
    return other is not null && ModuleType.FullName == other.ModuleType.FullName;
  }

  public override bool Equals(object? obj)
  {
    if (obj is not PluginCommandContainer other)
      return false;

    return Equals(other);
  }

  public override int GetHashCode()
  {
    return ModuleType.GetHashCode();
  }
}

/// <summary>
/// Commands found by reflection in module types have both Method and Function set. Commands that
/// the loaders build from Initialise output have only Function set, and Method stays null.
/// </summary>
public class PluginCommand
{
  public MethodInfo Method { get; set; }
  public CorePlugins.Attributes.PluginFunction Function { get; set; }
}

public class ResourceEditorPluginLoader : IPluginLoader
{
  /// <summary>
  /// Signature for the load and unload events. SystemPluginLoader uses it too.
  /// </summary>
  public delegate void ResourceEditorEvent(ResourceEditor resourceEditor);

  public ResourceEditorPluginLoader()
  {
    ResourceEditors = new();
  }

  /// <summary>
  /// This list belongs to each instance, while the assembly cache is static. Two loader instances
  /// therefore share scan results but not their editors.
  /// </summary>
  public List<ResourceEditor> ResourceEditors;
  private static Dictionary<GmAssembly, PluginAssemblyCacheEntry> AssemblyCache { get; } = new();
  public event ResourceEditorEvent OnResourceEditorLoaded;
  public event ResourceEditorEvent OnResourceEditorUnloaded;

  public string SupportedPluginType => "resource editor";

  public bool IsPluginDataValid(GmPlugin plugin, IPluginData pluginData)
  {
    return true;
  }

  public bool TryParsePluginData(JsonDocument json, out IPluginData? data)
  {
    return EditorData.TryFromJsonDocument(json, out data);
  }

  public bool LoadPlugin(GmPlugin plugin)
  {
    var allPlugins = new List<IPlugin>();
    var allModuleContainers = new List<PluginCommandContainer>();

    foreach (var gmAssembly in plugin.RequiredAssemblies)
      if (LoadPluginAssembly(
            gmAssembly,
            out var allFoundPlugins,
            out var foundModuleContainers))
      {
        // Add everything to list
        allPlugins.AddRange(allFoundPlugins);
        allModuleContainers.AddRange(foundModuleContainers);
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
    if (allPlugins.Count != 1)
    {
      // Example: for a plugin named "Foo" whose assemblies expose IPlugins named "Foo" and "Bar",
      // the filter keeps one and loading continues. If two of them are named "Foo", or none is,
      // the count is not 1 and this error is queued.
      var nameMatchError = new IPluginNameMatchError(plugin, allPlugins);
      CorePlugins.CorePlugins.ErrorQueue.Enqueue(nameMatchError);

      return false;
    }

    var pluginInterface = allPlugins[0];

    // When the assemblies came from the cache, this is the same IPlugin instance as before, so
    // Initialise runs on it again for each load.
    pluginInterface.Initialise(out var commands);

    var pluginCommands = new List<PluginCommand>();
    // Each returned function becomes a PluginCommand whose Method is left null.
    commands.ForEach(f =>
    {
      pluginCommands.Add(new PluginCommand
      {
        Function = f
      });
    });

    var resourceEditor = new ResourceEditor(plugin, pluginInterface, pluginCommands, allModuleContainers);
    ResourceEditors.Add(resourceEditor);
    // The event fires after the editor is added, so handlers already find it in ResourceEditors.
    OnResourceEditorLoaded?.Invoke(resourceEditor);

    return true;
  }


  /// <summary>
  /// Unlike the library loader, this version treats an assembly with no IPlugin as a failure.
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
      // On a hit, the cached Assembly is copied back onto the GmAssembly before the cached lists
      // are returned.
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
      // An empty result, whether no type qualified or the scan queued an exception, fails here and
      // is not cached. A later load therefore scans the assembly again.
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
  /// Cache entries are removed even when no editor was registered for the plugin, so the next load
  /// scans the assemblies again and creates new IPlugin instances.
  /// </summary>
  public void UnloadPlugin(GmPlugin plugin)
  {
    var editable = ResourceEditors.FirstOrDefault(re => re.Plugin.Equals(plugin));

    // Clear any cache entries
    foreach (var gmAssembly in plugin.RequiredAssemblies)
    {
      AssemblyCache.Remove(gmAssembly);
    }

    if (editable == null)
    {
      return;
    }

    ResourceEditors.Remove(editable);
    // Raised after removal, so handlers no longer see the editor in ResourceEditors.
    OnResourceEditorUnloaded?.Invoke(editable);
  }
}

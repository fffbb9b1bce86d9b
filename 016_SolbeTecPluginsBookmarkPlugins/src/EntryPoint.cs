using System.Collections.Generic;
using CorePlugins;
using CorePlugins.Attributes;

namespace SolbeTec.Plugins.BookmarkPlugins;

/// <summary>
/// Entry point for running the Bookmark Plugins plugin.
/// </summary>
public sealed class EntryPoint : IPlugin
{
  public string Name => "BookmarkPlugins";
  /// <summary>
  /// An empty flag string is passed as is.
  /// </summary>
  public string FeatureFlag => "";

  public void Initialise(out List<PluginFunction> pluginCommands)
  {
    // The plugin registers no commands; the list stays empty.
    pluginCommands = new List<PluginFunction>();
  }

  public void Unload()
  {
  }
}

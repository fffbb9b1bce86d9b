/*
 * Registers the help plugin with the host: Initialise hands back a new list of two commands, both
 * raised on "ide_loaded" with action "create", one for HelpModule and one for HelpMenu, while
 * Unload releases nothing.
 */
using System.Collections.Generic;
using CorePlugins;
using CorePlugins.Attributes;

namespace SolbeTec.Plugins.HelpPlugins
{
  public sealed class EntryPoint : IPlugin
  {
    public string Name => nameof (HelpPlugins);

    public string FeatureFlag => "";

    public void Initialise(out List<PluginFunction> pluginCommands)
    {
      pluginCommands = new List<PluginFunction>();
      pluginCommands.Add(new PluginFunction("open_help_module", "ide_loaded", "Open the help module", "create", typeof (HelpModule)));
      pluginCommands.Add(new PluginFunction("open_help_menu", "ide_loaded", "Help menu module", "create", typeof (HelpMenu)));
    }

    public void Unload()
    {
    }
  }
}

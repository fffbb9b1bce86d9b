/*
 * Plugin entry point that contributes no commands; initialising it only registers the
 * GmpmPreferences type with the preferences manager, and unloading does nothing.
 */
using System.Collections.Generic;
using CorePlugins;
using CorePlugins.Attributes;
using SolbeTec.Core.Utils.Preferences;

namespace SolbeTec.Plugins.GmpmBindings
{
  public class EntryPoint : IPlugin
  {
    public void Initialise(out List<PluginFunction> pluginCommands)
    {
      pluginCommands = new List<PluginFunction>();
      PreferencesManager.Register(typeof(GmpmPreferences));
    }

    public void Unload() { }

    public string Name => "GmpmBindings";
    public string FeatureFlag { get; }
  }
}

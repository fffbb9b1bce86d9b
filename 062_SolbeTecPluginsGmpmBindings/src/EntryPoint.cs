/*
 * Registers GmpmPreferences with PreferencesManager on initialisation, returns an empty command
 * list, and does nothing on unload.
 */
using CorePlugins;
using CorePlugins.Attributes;
using SolbeTec.Core.Utils.Preferences;

namespace SolbeTec.Plugins.GmpmBindings;
public class EntryPoint : IPlugin
{
    public void Initialise(out List<PluginFunction> pluginCommands)
    {
        pluginCommands = [];
        PreferencesManager.Register(typeof(GmpmPreferences));
    }

    public void Unload()
    {
    }

    public string Name => "GmpmBindings";

    public string FeatureFlag { get; }
}

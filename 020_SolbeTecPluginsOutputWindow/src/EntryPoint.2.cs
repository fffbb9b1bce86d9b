/*
 * Registers the plugin named OutputWindow: initialisation returns one create command,
 * open_output_panel, bound to DefaultOutputWindow, and registers that window's preferences
 * beforehand; unloading does nothing.
 */
namespace SolbeTec.Plugins.OutputWindow
{
    using System.Collections.Generic;
    using CorePlugins;
    using CorePlugins.Attributes;

    public sealed class EntryPoint : IPlugin
    {
        public string Name => @"OutputWindow";

        public string FeatureFlag => "";

        public void Initialise(out List<PluginFunction> pluginCommands)
        {
            pluginCommands = new List<PluginFunction>();
            pluginCommands.Add(new PluginFunction("open_default_output_view", "open_output_panel", "Open the Output panel", "create", typeof(DefaultOutputWindow)));

            // Output settings
            DefaultOutputWindow.InitialisePreferences();
        }

        public void Unload()
        {
        }
    }
}

/*
 * Plugin entry point that registers one command opening the output panel as a DefaultOutputWindow,
 * then registers that window's preference type so its style setting exists before any window is
 * created.
 */
using System.Collections.Generic;
using CorePlugins;
using CorePlugins.Attributes;

namespace SolbeTec.Plugins.OutputWindow
{
    public sealed class EntryPoint : IPlugin
    {
        public string Name => "OutputWindow";
        public string FeatureFlag => "";

        public void Initialise(out List<PluginFunction> pluginCommands)
        {
            pluginCommands = new List<PluginFunction>();

            pluginCommands.Add(new PluginFunction("open_default_output_view", "open_output_panel", "Open the Output panel", "create", typeof(DefaultOutputWindow)));

            DefaultOutputWindow.InitialisePreferences();
        }

        public void Unload()
        {
        }
    }

}

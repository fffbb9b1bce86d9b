using System.Collections.Generic;
using CorePlugins;
using CorePlugins.Attributes;

namespace SolbeTec.Plugins.Inspector
{
    /// <summary>
    /// The plugin's entry (no file declares it; written as the other folders' entry points are): open_inspector, which
    /// the code editor and other parts call, creates an inspector window (InspectorModule).
    /// </summary>
    public sealed class EntryPoint : IPlugin
    {
        public string Name => "Inspector";
        public string FeatureFlag => "";

        public void Initialise(out List<PluginFunction> pluginCommands)
        {
            pluginCommands = new List<PluginFunction>();
            pluginCommands.Add(new PluginFunction("yy_open_inspector", "open_inspector", "Open the inspector", "create", typeof(InspectorModule)));
        }

        public void Unload()
        {
        }
    }
}

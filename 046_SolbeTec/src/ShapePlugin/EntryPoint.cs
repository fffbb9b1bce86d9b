/*
 * Plugin entry point named ShapePlugin that registers no commands and keeps no state to release on
 * unload.
 */
using CorePlugins;
using CorePlugins.Attributes;
using System.Collections.Generic;

namespace ShapePlugin
{
    public sealed class EntryPoint : IPlugin
    {
        public string Name
        {
            get { return "ShapePlugin"; }
        }

        public string FeatureFlag
        {
            get { return ""; }
        }

        public void Initialise(out List<PluginFunction> pluginCommands)
        {
            // The out parameter must be assigned before returning, so callers receive an empty
            // list rather than null.
            pluginCommands = new List<PluginFunction>();
        }

        public void Unload()
        {
        }
    }
}

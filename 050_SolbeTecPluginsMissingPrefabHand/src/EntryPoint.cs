using CorePlugins;
using CorePlugins.Attributes;
using System.Collections.Generic;

namespace SolbeTec.Plugins.MissingPrefabHandler
{
    public class EntryPoint: IPlugin
    {
        /// <summary>
        /// Builds a fresh list on every call, so the host receives only these commands;
        /// MissingPrefabHandling and PrefabPackages are created through their types when the start screen signals ready.
        /// </summary>
        public void Initialise(out List<PluginFunction> pluginCommands)
        {
            pluginCommands = new List<PluginFunction>();

            pluginCommands.Add(new PluginFunction("missing_prefab_handling", "start_screen_ready", "Commands to handle missing prefabs", "create", typeof(MissingPrefabHandling)));
            pluginCommands.Add(new PluginFunction("prefab_packages", "start_screen_ready", "The prefab libraries of installed packages", "create", typeof(PrefabPackages)));
        }

        public void Unload()
        {
        }

        public string Name 
        {
            get
            {
                return "MissingPrefabHandler";
            }
        }

        /// <summary>
        /// When set, this plugin is only available on builds which
        /// have this flag set to active.
        /// </summary>
        public string FeatureFlag
        {
            get
            {
                // Empty string means no feature flag applies, so the plugin is offered on every
                // build.
                return "";
            }
        }
    }
}

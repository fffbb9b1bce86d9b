/*
 * Registers this plugin under the name "Audio" with an empty feature flag, and returns four plugin
 * functions, each given "ide_loaded" and "create", for the Audio, Asset, Cache and DeviceManager
 * types; Unload does nothing.
 */
using System.Collections.Generic;
using CorePlugins;
using CorePlugins.Attributes;

namespace SolbeTec.Plugins.Audio
{
    public sealed class EntryPoint : IPlugin
    {
        public string Name => "Audio";
        public string FeatureFlag => "";

        public void Initialise(out List<PluginFunction> pluginCommands)
        {
            pluginCommands = new List<PluginFunction>
            {
                new PluginFunction("audio", "ide_loaded", "audio", "create", typeof(Audio)),
                new PluginFunction("asset", "ide_loaded", "audio asset", "create", typeof(Asset)),
                new PluginFunction("cache", "ide_loaded", "audio cache", "create", typeof(Cache)),
                new PluginFunction("device_manager", "ide_loaded", "audio device manager", "create", typeof(DeviceManager))
            };
        }

        public void Unload()
        {
		}
    }
}

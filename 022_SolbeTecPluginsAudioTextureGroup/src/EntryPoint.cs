/*
 * Registers the plugin by name with an empty feature flag. It exposes two commands, one opening
 * the texture group manager and one opening the audio group manager, and each is bound to its own
 * plugin type.
 */
using CorePlugins;
using CorePlugins.Attributes;
using System.Collections.Generic;

namespace SolbeTec.Plugins.AudioTextureGroups
{
    public sealed class EntryPoint : IPlugin
    {
        public string Name
        {
            get { return "AudioTextureGroups"; }
        }

        public string FeatureFlag
        {
            get { return ""; }
        }

        public void Initialise(out List<PluginFunction> pluginCommands)
        {
            pluginCommands = new List<PluginFunction>();

            pluginCommands.Add(new PluginFunction("open_yy_texture_manager", "manage_texture_groups", "Manage project texture groups", "create", typeof(TextureGroupPlugin)));
            pluginCommands.Add(new PluginFunction("open_yy_audio_manager", "manage_audio_groups", "Manage project audio groups", "create", typeof(AudioGroupPlugin)));
        }

        /// <summary>
        /// Unloading needs no cleanup, so this is left empty.
        /// </summary>
        public void Unload() {
        }
    }
}

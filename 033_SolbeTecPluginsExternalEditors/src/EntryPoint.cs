/*
 * Registers the plugin as "ExternalEditors" with an empty feature flag and one command,
 * "open_external_editor", labelled "create" and bound to ExternalEditorModule. The plugin keeps no
 * state, so Unload has nothing to release.
 */
using System.Collections.Generic;
using CorePlugins;
using CorePlugins.Attributes;
using SolbeTec.Core;
using SolbeTec.Core.Utils.Preferences;

namespace SolbeTec.Plugins.ExternalEditors
{
    public sealed class EntryPoint : IPlugin
    {
        public string Name { get { return "ExternalEditors"; } }
        public string FeatureFlag { get { return ""; } }

        public void Initialise(out List<PluginFunction> pluginCommands)
        {
            // The out list is always replaced with a fresh list, so anything the caller passed in
            // is discarded.
            pluginCommands = new List<PluginFunction>();

            pluginCommands.Add(new PluginFunction("open_external_editor", null, "Open an external editor", "create", typeof(ExternalEditorModule)));
        }

        public void Unload()
        {
        }
    }
}

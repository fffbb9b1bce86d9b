/*
 * Registers this plugin's two IDE commands, one for find and one for replace, both bound to the
 * SearchInScript type. Initialise hands them back through an out list, and Unload does nothing.
 */
using System.Collections.Generic;
using CorePlugins;
using CorePlugins.Attributes;

namespace SolbeTec.Plugins.SearchInScriptPlugin
{
    /// <summary>
    /// The entry point that must be implemented.
    /// </summary>
    public sealed class EntryPoint : IPlugin
    {
        public string Name => "SearchInScript";

        public string FeatureFlag => "";

        public EntryPoint()
        {
        }

        // Allows the IDE to query the PluginFunctions contained in this plugin.
        public void Initialise(out List<PluginFunction> pluginCommands)
        {
            // A new list is built on every call, so calling Initialise again never duplicates
            // entries.
            pluginCommands = new List<PluginFunction>();

            pluginCommands.Add(new PluginFunction("yy_open_search_in_script_find",
                                              "open_search_in_script_find",
                                              "Open the search in script dialog", "create", typeof(SearchInScript)));

            // Both commands share the SearchInScript type and differ only in their identifiers and
            // descriptions.
            pluginCommands.Add(new PluginFunction("yy_open_search_in_script_replace",
                                              "open_search_in_script_replace",
                                              "Open the search in script with replace dialog", "create", typeof(SearchInScript)));
        }

        /// <summary>
        /// Nothing is set up outside Initialise, so there is nothing to release here.
        /// </summary>
        public void Unload()
        {
        }
    }
}

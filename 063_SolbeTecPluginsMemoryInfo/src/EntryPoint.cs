using System;
using System.Collections.Generic;
using CorePlugins;
using CorePlugins.Attributes;
using SolbeTec.KeyboardShortcuts;

namespace SolbeTec.Plugins.MemoryInfo
{
    /// <summary>
    /// Sample plugin for the entry point for the application.
    /// </summary>
    public sealed class EntryPoint : IPlugin
    {
        #region IPlugin Members

        /// <summary>
        /// Gets the name for this plugin
        /// </summary>
        public string Name
        {
            get { return "MemoryInfo"; }
        }

        /// <summary>
        /// Gets the feature flag for this plugin
        /// </summary>
        public string FeatureFlag
        {
            // An empty flag is returned, so this plugin is not tied to any named feature flag.
            get { return ""; }
        }

        /// <summary>
        /// Initialises this plugin
        /// </summary>
        /// <param name="pluginCommands">Return a list of plugin commands to be registered</param>
        public void Initialise(out List<PluginFunction> pluginCommands)
        {
            pluginCommands = new List<PluginFunction>();

            {
                PluginFunction meta = new PluginFunction(
                    function: "yy_run_memory_info",
                    method: "run_memory_info",
                    "Run the memory info",
                    category: "create",
                    typeof(MemoryInfoModule)
                    );
                pluginCommands.Add(meta);

                // The hotkey is registered here, inside the shortcut helper, and not through the
                // returned command list.
                var shortcut = CreateShortcut("Run Memory Info", "run_memory_info", new object[] { });
                if(shortcut != null)
                {
                    // The null check only guards the flag; the hotkey is already registered by
                    // this point.
                    shortcut.IsDeveloperOnly = true;
                }
            }

            // The closure captures the function name and args, so pressing the hotkey runs the
            // same "run_memory_info" command that the plugin function maps to.
            Shortcut CreateShortcut(string hotkeyName, string function, object[] args)
            {
                Action f = new Action(() =>
                {
                    Command.execute(function, args);
                });
                return SimpleGlobalHotkey(hotkeyName, f);
            }

        }

        /// <summary>
        /// Unloads this plugin
        /// </summary>
        public void Unload()
        {
        }

        internal static Shortcut SimpleGlobalHotkey(string hotkeyName, Action action)
        {
            // The returned shortcut is the same object that was registered, so flags set on it
            // later, such as IsDeveloperOnly, apply to the live hotkey.
            GlobalShortcut result = new GlobalShortcut(hotkeyName, action);
            KeyboardShortcutManager.RegisterShortcut(result);
            return result;
        }
        #endregion
    }
}

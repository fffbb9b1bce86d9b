/*
 * Registers the Go To plugin with the host. It adds a plugin command "goto_type" that creates
 * GoToTypeModule, and a global hotkey that runs that command. The two helpers wrap an action, or a
 * command name with its arguments, in a GlobalShortcut and register it with the shortcut manager.
 */
using System;
using System.Collections.Generic;
using CorePlugins;
using SolbeTec.KeyboardShortcuts;
using SolbeTec;
using SolbeTec.Plugins.GoToPlugin.Hotkeys;

namespace SolbeTec.Plugins.GoToPlugin
{
    public sealed class EntryPoint : IPlugin
    {
        // IPlugin interface
        public string Name
        {
            get { return "GoToPlugin"; }
        }
        public string FeatureFlag
        {
            get { return ""; }
        }
        public void Initialise(out List<CorePlugins.Attributes.PluginFunction> pluginCommands)
        {
            pluginCommands = new List<CorePlugins.Attributes.PluginFunction>();

            pluginCommands.Add(new CorePlugins.Attributes.PluginFunction("yy_goto_type", "goto_type", "Easily and intelligently navigate your project", "create", typeof(GoToTypeModule)));

            // Pressing the hotkey does nothing until the project has finished loading.
            Action openGoTo = () =>
            {
                if (SolbeTec.IDE.IsProjectLoadingComplete)
                    Command.execute("goto_type");
            };
            RegisterNewShortcut(HotkeyNames.OpenGoToMenu, openGoTo);
        }
        public void Unload()
        {
        }

        /// <summary>
        /// Wraps the action in a GlobalShortcut, registers it and returns it to the caller.
        /// </summary>
        internal static Shortcut RegisterNewShortcut(string hotkeyName, Action action)
        {
            var shortcut = new GlobalShortcut(hotkeyName, action);
            KeyboardShortcutManager.RegisterShortcut(shortcut);
            return shortcut;
        }

        /// <summary>
        /// Overload that builds an action running the named command with the given arguments
        /// whenever the hotkey fires.
        /// </summary>
        internal static Shortcut RegisterNewShortcut(string hotkeyName, string function, params object[] args)
        {
            Action action = () =>
            {
                Command.execute(function, args);
            };
            return RegisterNewShortcut(hotkeyName, action);
        }
    }
}

/*
 * Registers the build plugin's commands and shortcuts and adjusts the IDE chrome when the plugin
 * is initialised. Initialise builds the command list and binds hotkey names to those commands. It
 * then swaps an existing target-select button for a TargetSelectButton, signals Common and finally
 * replaces the build menu bar entry.
 */
#nullable disable
using System.Collections.Generic;
using SolbeTec.Core.Utils;
using CorePlugins;
using CorePlugins.Attributes;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Styles;
using static SolbeTec.IDE;
using SolbeTec.KeyboardShortcuts;
using static SolbeTec.Plugins.Build.Preferences;
using SolbeTec.Plugins.PackageManager;
using System;

namespace SolbeTec.Plugins.Build
{
    public sealed class EntryPoint : IPlugin
    {
        public string Name { get { return "Build"; } }

        public string FeatureFlag { get { return ""; } }

        public void Initialise(out List<PluginFunction> pluginCommands)
        {
            // Add plugin functions here
            pluginCommands =new List<PluginFunction>();
            // Each entry pairs a command name with the class that handles it; run and debug both
            // map to RunProgram and differ only by name.
            pluginCommands.Add(new PluginFunction("yy_package_program", "package_program", "Run current program", "create", typeof(PackageProgram)));
            pluginCommands.Add(new PluginFunction("yy_run_program", "run_program", "Run current program", "create", typeof(RunProgram)));
            pluginCommands.Add(new PluginFunction("yy_debug_program", "debug_program", "Debug current program", "create", typeof(RunProgram)));
            pluginCommands.Add(new PluginFunction("yy_stop_program", "stop_program", "Stop the current program", "create", typeof(StopProgram)));
            pluginCommands.Add(new PluginFunction("yy_clean_program", "clean_program", "Clean the current program", "create", typeof(CleanProgram)));
            pluginCommands.Add(new PluginFunction("yy_build_progress", "build_started", "Report build progress", "create", typeof(BuildProgressModule)));

            // add keyboard shortcuts here

            _ = CreateKeyboardShortcut("Run", "run_program");
            // Debug reuses the run_program command with a "debug" argument rather than invoking
            // the registered debug_program command.
            _ = CreateKeyboardShortcut("Debug", "run_program", "debug");
            _ = CreateKeyboardShortcut("Clean", "clean_program");
            _ = CreateKeyboardShortcut("Package", "package_program");

            // Searched recursively in the primary desktop's stack panel; when it is absent nothing
            // is replaced.
            Button oldHackedButton = IDE.WindowManager.GetDesktopDetails(GUI.DesktopManager.PrimaryDesktop).stackPanel.FindGadget<Button>("target_select_button", true);
            if (oldHackedButton!=null)
            {
                var build_target_select_new = new TargetSelectButton();
                // The new button goes in at index 0 of the old button's parent before the old one
                // is detached and destroyed, while the parent is still reachable; the layout ID is
                // then reused and callbacks are hooked last.
                oldHackedButton.parent.AddChildGadget(build_target_select_new, 0);
                oldHackedButton.RemoveFromParent();
                oldHackedButton.Destroy();
                build_target_select_new.LayoutID = new("target_select_button");
                build_target_select_new.HookupCallbacks();
            }

            Common.PluginInitialised();
            InitBuildMenu();
        }

      
        void InitBuildMenu()
        {
            DesktopDetails details = IDE.WindowManager.GetDesktopDetails(SolbeTec.IDE.MasterDesktopID);
            // Only a desktop with chrome has a menu bar to patch; otherwise the build menu is left
            // as is.
            if (details.HasChrome())
            {
                MenuBar mb = details.MasterMenuBar;
                // Retrieves the bar_build entry, passing true, and puts a BuildMenu in its place.
                MenuBarEntry me2 = mb.RetrieveBarEntry("bar_build", true);
                BuildMenu buildHackMenu = new BuildMenu();
                mb.ReplaceEntry(me2, buildHackMenu);
            }
        }

        /// <summary>
        /// Nothing is undone here, so registered shortcuts and replaced gadgets stay in place.
        /// </summary>
        public void Unload()
        {
        }

        /// <summary>
        /// creats a keyboard shortcut for this manager
        /// </summary>
        /// <param name="hotkeyName">the hotkey name</param>
        /// <param name="action">The action to set</param>
        /// <returns></returns>
        internal static Shortcut CreateKeyboardShortcut(string hotkeyName, Action action)
        {
            // Registers the shortcut globally and also returns it, so callers may keep or discard
            // the handle.
            GlobalShortcut ks = new GlobalShortcut(hotkeyName, action);
            KeyboardShortcutManager.RegisterShortcut(ks);

            return ks;
        }

        /// <summary>
        /// creats a simple keyboard shortcut
        /// </summary>
        internal static Shortcut CreateKeyboardShortcut(string hotkeyName, string function, params object[] args)
        {
            // The lambda captures function and args, so Command.execute runs with them each time
            // the shortcut fires rather than at registration.
            var lambda = () => { Command.execute(function, args); };

            return CreateKeyboardShortcut(hotkeyName, lambda);
        }
    }
}

using System.Collections.Generic;
using CorePlugins;
using CorePlugins.Attributes;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Plugins.SettingsEditor.Hotkeys;

namespace SolbeTec.Plugins.SettingsEditor
{
    /// <summary>
    /// The plugin's entry (no file declares it; written as the other folders' entry points are): open_prefs_tree, which
    /// the build, external editors and bug reporter parts call with a preference path, creates the Preferences dialog
    /// (PreferencesDialog); the hotkey "Open Preferences" runs it. open_options_editor, which the build's configuration
    /// checks, the compile errors window, Go To and the template export call, creates the game options editor (GameOptionsDialog).
    /// </summary>
    public sealed class EntryPoint : IPlugin
    {
        public string Name => "SettingsEditor";
        public string FeatureFlag => "";

        public void Initialise(out List<PluginFunction> pluginCommands)
        {
            pluginCommands = new List<PluginFunction>();
            pluginCommands.Add(new PluginFunction("yy_open_prefs_tree", "open_prefs_tree", "Open the Preferences", "create", typeof(PreferencesDialog)));
            pluginCommands.Add(new PluginFunction("yy_open_options_editor", "open_options_editor", "Open the game options editor", "create", typeof(GameOptionsDialog)));
            KeyboardShortcutManager.RegisterShortcut(new GlobalShortcut(HotkeyNames.OpenPreferences, () => Command.execute("open_prefs_tree")));
        }

        public void Unload()
        {
        }
    }
}

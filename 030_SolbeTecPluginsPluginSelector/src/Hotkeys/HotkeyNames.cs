/*
 * Holds one string constant, the name for the plugin-management hotkey.
 */
using SolbeTec.KeyboardShortcuts;

namespace SolbeTec.Plugins.PluginSelector.Hotkeys;

public static class HotkeyNames
{
    public const string ManagePlugins = "Manage Plugins";
}

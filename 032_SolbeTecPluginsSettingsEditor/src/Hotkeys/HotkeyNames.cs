/*
 * Holds a constant string naming the hotkey that opens preferences.
 */
namespace SolbeTec.Plugins.SettingsEditor.Hotkeys;

public class HotkeyNames
{
	public const string OpenPreferences = "Open Preferences";
}

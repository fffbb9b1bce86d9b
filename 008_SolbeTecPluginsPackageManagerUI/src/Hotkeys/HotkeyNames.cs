/*
 * Holds hotkey identifiers; `nameof` makes `Open` resolve to "PackageManagerUI.Open".
 */
namespace SolbeTec.Plugins.PackageManagerUI.Hotkeys;

public static class HotkeyNames
{
	public const string Open = $"{nameof(PackageManagerUI)}.Open";
}

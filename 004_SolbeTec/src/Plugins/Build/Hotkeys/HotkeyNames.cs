/*
 * Holds constant build hotkey names, grouped as catalog actions and major targets; each value
 * equals its name.
 */
namespace SolbeTec.Plugins.Build.Hotkeys
{
  public class HotkeyNames
  {
    // Catalog
    public const string Run = "Run";
    public const string Debug = "Debug";

    // Major Targets
    public const string Clean = "Clean";
    public const string Package = "Package";
  }
}

/*
 * Holds the display name EntryPoint uses when registering the memory-info hotkey.
 */
namespace SolbeTec.Plugins.MemoryInfo.Hotkeys
{
    public static class HotkeyNames
    {
        public const string RunMemoryInfo = "Run Memory Info";
    }
}

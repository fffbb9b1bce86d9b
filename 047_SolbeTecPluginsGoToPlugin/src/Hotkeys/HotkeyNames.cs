/*
 * Hotkey names shared by the plugin entry point and the Go To window.
 */
namespace SolbeTec.Plugins.GoToPlugin.Hotkeys
{
    public static class HotkeyNames
    {
        public const string OpenGoToMenu = "Open GoTo Menu";
        public const string PerformanceTest = "Go To Performance Test";
    }
}

/*
 * Holds the breakpoint toggle hotkey's display name as a shared constant.
 */
namespace SolbeTec.Plugins.BreakpointPlugins.Hotkeys {
    public class HotkeyNames {
        public const string ToggleBreakpoints = "Toggle Breakpoints";
    }
}

/*
 * Display names for the debugger's three step commands, kept as shared constants.
 */
using SolbeTec.Core.Utils;
using SolbeTec.User;

namespace SolbeTec.Plugins.Debugger.Hotkeys;

public static class HotkeyNames
{
    public const string StepInto = "Step Into";
    public const string StepOver = "Step Over";
    public const string StepOut = "Step Out";
}

namespace SolbeTec.Plugins.WorkspaceOverview.Hotkeys;

/// <summary>
/// The list of hotkey names that the plugin may register. 
/// </summary>
#pragma warning disable CS1591
public static class HotkeyNames
{
    /// <summary>
    /// Must equal the name given to RegisterGlobalAction in EntryPoint, because Hotkey.IsPressed
    /// looks shortcuts up by name.
    /// </summary>
    public const string OpenWorkspaceOverview = "Open Workspace Overview";
    public const string WorkspaceOverviewFlowBackwards = "Workspace Overview Flow Backwards";
}
#pragma warning restore CS1591

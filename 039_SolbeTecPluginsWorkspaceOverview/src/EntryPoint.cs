/*
 * Registers the plugin with the host. Initialise returns one PluginFunction that binds the
 * open_workspace_overview command to WorkspaceOverviewModule. It also binds a global shortcut to
 * run that same command. The second RegisterGlobalAction overload wraps a command name and its
 * arguments in a closure that calls Command.execute, then passes that closure to the first
 * overload, which registers it with KeyboardShortcutManager.
 */
using CorePlugins;
using CorePlugins.Attributes;
using SolbeTec.KeyboardShortcuts;

namespace SolbeTec.Plugins.WorkspaceOverview;

#pragma warning disable CS1591
public sealed class EntryPoint : IPlugin
{
    public string Name => "WorkspaceOverview";
    public string FeatureFlag => "";
    
    public void Initialise(out System.Collections.Generic.List<PluginFunction> pluginCommands)
    {
        pluginCommands = new System.Collections.Generic.List<PluginFunction>();
        pluginCommands.Add(new PluginFunction("yy_open_workspace_overview", "open_workspace_overview", "Easily navigate your workspaces", "create", typeof(WorkspaceOverviewModule)));

        // This shortcut name equals HotkeyNames.OpenWorkspaceOverview, which the module checks in
        // ExecuteShortcuts while its popup is open.
        RegisterGlobalAction("Open Workspace Overview", "open_workspace_overview");
    }

    public void Unload()
    {
    }

    internal static Shortcut RegisterGlobalAction(string hotkeyName, System.Action action)
    {
        GlobalShortcut shortcut = new GlobalShortcut(hotkeyName, action);
        KeyboardShortcutManager.RegisterShortcut(shortcut);

        return shortcut;
    }

    internal static Shortcut RegisterGlobalAction(string hotkeyName, string function, params object[] args)
    {
        // args is captured by the closure, so the same array goes to Command.execute on each
        // press.
        var commandCaller = () =>
        {
            Command.execute(function, args);
        };

        return RegisterGlobalAction(hotkeyName, commandCaller);
    }

}
#pragma warning restore CS1591

/*
 * Registers the plugin's commands on load: two that create the search dialog and the search output
 * panel, and a function command that resets the search dialog's saved layout. It also binds a
 * global keyboard shortcut that runs the open-search command by name, through helpers that wrap a
 * command call in a registered GlobalShortcut.
 */
using System;
using System.Collections.Generic;
using CorePlugins;
using CorePlugins.Attributes;
using SolbeTec.KeyboardShortcuts;

namespace SolbeTec.Plugins.SearchAndReplace;

public sealed class EntryPoint : CorePlugins.IPlugin
{
    public string Name { get => "SearchAndReplace"; }

    public string FeatureFlag { get => ""; }

    public void Initialise(out List<PluginFunction> pluginCommands)
    {
        // The out parameter must be assigned before any Add, so a new list is built on each call.
        pluginCommands = new List<PluginFunction>();
        
        pluginCommands.Add(
            new PluginFunction(
                "yy_open_search_replace", 
                "open_search_replace", 
                "Open the search dialog", 
                "create", 
                typeof(SearchReplaceDialog)));
        pluginCommands.Add(
            new PluginFunction(
                "yy_open_search_output_panel",
                "open_search_output_panel",
                "Open the search output panel",
                "create",
                typeof(SearchOutputWindow)));

        var ff = new SolbeTec.Plugins.Attributes.Function("yy_search_replace_clear_layout", "close_project_layout",
            "Clear Last Position if Search Window closed", "function");
        // The delegate is split so that its MethodInfo goes into the function descriptor and its
        // Target object goes to Command.add.
        Action actionDelegate = () => SearchReplaceDialog.OnResetProjectLayout();
        ff.method = new SolbeTec.Plugins.Attributes.MethodContainer(actionDelegate.Method);
        Command.add(ff, actionDelegate.Target);
        
           // The command name matches the second argument of the search dialog's PluginFunction
           // above.
           RegisterShortcutFunction("Open Search and Replace", "open_search_replace");
    }

    internal static Shortcut RegisterShortcutAction(string hotkeyName, Action action)
    {
        var shortcut = new GlobalShortcut(hotkeyName, action);
        KeyboardShortcutManager.RegisterShortcut(shortcut);
        return shortcut;
    }

    internal static Shortcut RegisterShortcutFunction(string hotkeyName, string function, params object[] args)
    {
        // The function name and args are captured once and passed to Command.execute each time the
        // shortcut fires.
        return RegisterShortcutAction(hotkeyName, () => Command.execute(function, args));
    }

    public void Unload()
    {
    }
}

/*
 * Registers the plugin with the host. It adds one command that opens the breakpoint manager,
 * subscribes a handler to project loading that runs that command, and then sets up the manager's
 * preferences.
 */
using CorePlugins;
using System.Collections.Generic;
using CorePlugins.Attributes;
using static SolbeTec.IDE;

namespace SolbeTec.Plugins.BreakpointPlugins {
    public sealed class EntryPoint: IPlugin
    {

        public string Name
            =>"BreakpointPlugins";

        public string FeatureFlag => "";

        public void Initialise(out List<PluginFunction> pluginCommands)
        {
            pluginCommands = new();

            // The second argument is the command id that the project-load handler executes by
            // name, so both strings must match.
            pluginCommands.Add(new PluginFunction("yy_breakpoint_manager_open", "open_breakpoint_mgr", "Open the breakpoint manager", "create", typeof(BreakpointManager)));

            // open on loaded
            OnProjectLoaded.DoEveryTime((_) =>
            {
                Command.execute("open_breakpoint_mgr");
            });

            BreakpointManager.InitialisePreferences();
        }

        public void Unload()
        {
            
        }
    }
}

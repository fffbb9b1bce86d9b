/*
 * Registers the plugin with its host by handing back two commands, one for a bug package and one
 * for a bug report, each bound to the module type that runs it. Unloading does nothing.
 */
using System.Collections.Generic;
using CorePlugins;
using CorePlugins.Attributes;

namespace SolbeTec.Plugins.BugReporter
{
    public sealed class EntryPoint : IPlugin
    {
        public string Name => "BugReporter";
        public string FeatureFlag => "";

        public void Initialise(out List<PluginFunction> pluginCommands)
        {
            // A new list is built on each call, so the host receives only these two entries.
            pluginCommands = new List<PluginFunction>();

            pluginCommands.Add(new PluginFunction(
                                "open_yy_create_bug_package",
                                "create_bug_package",
                                "Create a bug package",
                                "create",
                                typeof(CreateBugPackageModule)));

            pluginCommands.Add(new PluginFunction(
                                "open_yy_create_bug_report",
                                "create_bug_report",
                                "Create a bug report",
                                "create",
                                typeof(CreateBugReportModule)));
        }

        public void Unload()
        {
        }
    }

    internal enum eBugRepYesNo
    {
        /// <summary>
        /// Yes is 0, so a default eBugRepYesNo value reads as Yes.
        /// </summary>
        Yes = 0,
        No = 1,
    }

    internal enum eBugReportVis
    {
        /// <summary>
        /// Public is 0, so an unset visibility defaults to Public.
        /// </summary>
        Public = 0,
        Private = 1,
    }
}

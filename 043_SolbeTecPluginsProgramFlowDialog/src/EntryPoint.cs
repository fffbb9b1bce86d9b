/*
 * Implements IPlugin with one plugin function, named create_program_flow_dialogs, which pairs the
 * strings ide_loaded and create with the ProgramFlowDialogsModule type.
 */
using CorePlugins;
using CorePlugins.Attributes;
using System.Collections.Generic;

namespace SolbeTec.Plugins.ProgramFlowDialogs
{
    public sealed class EntryPoint : IPlugin
    {
        public string Name => "ProgramFlowDialogs";
        public string FeatureFlag => "";

        public void Initialise(out List<PluginFunction> pluginCommands)
        {
            // An out parameter must be assigned before returning, so each call hands back a new
            // list.
            pluginCommands = new List<PluginFunction>();

            pluginCommands.Add(new PluginFunction(
                "create_program_flow_dialogs",
                "ide_loaded",
                "Create the program flow dialogs module",
                "create",
                typeof(ProgramFlowDialogsModule)));
        }

        /// <summary>
        /// Holds no state, since Initialise keeps nothing.
        /// </summary>
        public void Unload() { }
    }
}

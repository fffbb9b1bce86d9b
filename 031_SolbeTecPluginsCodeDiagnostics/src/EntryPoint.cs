/*
 * Plugin entry point: Initialise returns a new list holding one plugin function bound to
 * DiagnosticsModule, and Unload does nothing.
 */
using CorePlugins;
using CorePlugins.Attributes;
using System.Collections.Generic;



namespace SolbeTec.Plugins.CodeDiagnostics;

public sealed class EntryPoint : IPlugin
{
    public string Name => "CodeDiagnostics";
    public string FeatureFlag => "";

    public void Initialise(out List<PluginFunction> pluginCommands)
	{

		pluginCommands = new();
		pluginCommands.Add(new PluginFunction("diagnostics_initialized", "show_diagnostics", "Initialize Diagnostics on IDE Load", "create", typeof(DiagnosticsModule)));
	}

    public void Unload()
    {
       
    }
}

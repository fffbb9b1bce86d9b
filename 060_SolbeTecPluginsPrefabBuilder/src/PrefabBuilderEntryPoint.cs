/*
 * Registers the plugin with a single command that opens PrefabBuilderModule, initialises the
 * module and registers the plugin flag. Unload unregisters the flag and then unloads the module.
 */
using System.Collections.Generic;
using SolbeTec;
using SolbeTec.GUI;
using SolbeTec.GUI.Layout;
using SolbeTec.Resources;
using static SolbeTec.IDE;

using SolbeTec.Plugins.PrefabBuilder;
using Core;

using CorePlugins;
using CorePlugins.Attributes;

namespace SolbeTec.Plugins.PrefabBuilder
{
	public sealed class PrefabBuilderEntryPoint : IPlugin
	{

		public string Name => "PrefabBuilder";
		public string FeatureFlag => null;

		public void Initialise(out List<PluginFunction> pluginCommands)
		{
            pluginCommands = new List<PluginFunction>();

			pluginCommands.Add( new PluginFunction ("yy_open_prefab_builder", "open_prefab_builder", "Opens prefab builder", "create", typeof(PrefabBuilderModule)));

			PrefabBuilderModule.PluginInitialised();

            PluginManager.RegisterPluginFlag(this.Name, "open_prefab_builder");


        }

		public void Unload()
		{
            PluginManager.UnregisterPluginFlag(this.Name);
            PrefabBuilderModule.Unload();
        }
	}

}

/*
 * Registers the plugin with the host. Initialise returns three commands: two open the DnD live
 * preview module and one opens the DnD editor module. It then calls DnDModule's setup. Unload does
 * nothing.
 */
using System.Collections.Generic;
using CorePlugins.Attributes;
using SolbeTec.Plugins.GMLVisual.Gadgets;
namespace SolbeTec.Plugins.GMLVisual
{
	public sealed class EntryPoint : CorePlugins.IPlugin
	{
		public string Name { get { return "GMLVisual"; } }
		public string FeatureFlag { get { return ""; } }
		
		public void Initialise(out List<PluginFunction> pluginCommands)
		{
			// Callable functions from Extensibility object
			pluginCommands = new List<PluginFunction>();
			pluginCommands.Add(new PluginFunction("yy_dnd_editor" , "start_dnd_editor" , "Opens the DnD editor", "create", typeof(DnDModule)));
			pluginCommands.Add(new PluginFunction("yy_dnd_preview", "open_dnd_preview", "Opens the DnD live preview", "create", typeof(DnDLivePreviewModule)));
			// This entry passes null where the other two give a second name, and it loads a
			// preview window for a given project.
			pluginCommands.Add(new PluginFunction("yy_dnd_preview_window", null, "Loads live preview window for a specific project", "create", typeof(DnDLivePreviewModule)));

			// Initialise plugin data
			DnDModule.PluginInitialised();
		}

		public void Unload()
		{
			
		}
	}
}

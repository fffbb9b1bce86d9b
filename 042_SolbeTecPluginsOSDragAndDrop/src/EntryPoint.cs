using CorePlugins;
using CorePlugins.Attributes;
using System.Collections.Generic;

namespace SolbeTec.Plugins.OSDragAndDrop
{
	/// <summary>
	/// Plugin that starts the OS drag-drop module.
	/// </summary>
	public sealed class EntryPoint : IPlugin
	{
		/// <summary>
		/// The plugin name.
		/// </summary>
		public string Name { get { return "OSDragAndDrop"; } }

		/// <summary>
		/// The plugin's feature flag; blank for this plugin.
		/// </summary>
		public string FeatureFlag { get { return ""; } }


		/// <summary>
		/// Hands the editor one command that creates the drop module once the editor has finished
		/// loading; the plugin registers nothing else.
		/// </summary>
		public void Initialise(out List<PluginFunction> pluginCommands)
		{
			pluginCommands = new List<PluginFunction>();
			// The "ide_loaded" trigger delays creation until the window manager exists, which
			// Initialise on the module relies on.
			pluginCommands.Add(new PluginFunction("yy_os_dragdrop_module", "ide_loaded", "Start the OS drag-drop module", "create", typeof(OSDragDropModule)));

		}

		public void Unload()
		{
		}
	}
}

using System;
using System.Collections.Generic;
using CorePlugins;
using CorePlugins.Attributes;

namespace SolbeTec.Plugins.ProjectToolOutputWindow
{
	public sealed class EntryPoint : IPlugin
	{
		public string Name { get { return "ProjectToolOutputWindow"; } }
		public string FeatureFlag { get { return ""; } }
		#region Private Variables
		private Int64 m_cid;
		#endregion

		//Called when the plugin manager wants functions from your plugin. Just fill out the functions list
		public void Initialise(out List<PluginFunction> pluginCommands)
		{
			pluginCommands = new List<PluginFunction>();
			// Registers the menu entry that creates the panel; the first string matches the
			// PluginFunction attribute on Popup and the layout save key.
			pluginCommands.Add(new PluginFunction("yy_popup_project_tool_output", "popup_project_tool_output", "Show Project Tool Output", "create", typeof(ProjectToolOutputWindow)));

			// Commands
			m_cid = Command.add(new Func<string>(ProjectToolOutputWindow.GetText).Method, null, "yy_get_projecttool_output_panel_text", "get_projecttool_output_panel_text", "Get ProjectTool output", "function");

			// Preferences must be registered here, before any panel is created, so the Get calls
			// in ProjectToolOutputWindow.Initialise find the type.
			ProjectToolOutputWindow.InitialisePreferences();
		}
		//Called when the PluginManager detects the plugin should quit.
		public void Unload()
		{
			Command.remove(m_cid);
		}
	}
}

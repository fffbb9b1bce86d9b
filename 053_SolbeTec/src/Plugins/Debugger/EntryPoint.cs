using System.Collections.Generic;
using CorePlugins;
using CorePlugins.Attributes;
using SolbeTec.GMDebug;
using SolbeTec.GMDebug.Networking;
using SolbeTec.Core.Utils.Preferences;

namespace SolbeTec.Plugins.Debugger 
{

	/// <summary>
	/// Plugin entry point: registers the debugger commands, sets up the debugger manager and its
	/// session handlers, and registers the debugger preferences.
	/// </summary>
	public sealed class EntryPoint : IPlugin
	{
		
		/// <summary>
		/// Name of the plugin
		/// </summary>
		public string Name => "Debugger";

		/// <summary>
		/// Feature flag required for the plugin to be all initialised
		/// </summary>
		public string FeatureFlag => "";
		
		/// <summary>
		/// Method for setting up the plugin and returning the dockables
		/// </summary>
		/// <param name="pluginCommands">list of commands this plugin calls</param>
		public void Initialise(out List<PluginFunction> pluginCommands)
		{
			// Generate the commands
			pluginCommands = new List<PluginFunction>();
			
			// build in functions
			pluginCommands.Add(new PluginFunction("yy_debugger", "open_debugger", 
				"Open debugger interface", "create", typeof(DebuggerModule)));
			pluginCommands.Add(new PluginFunction("yy_opendebuggerviewfromtexteditor", "OpenDebuggerViewFromTextEditor", 
				"Open a Debugger View from The Text Editor", "function"));
			pluginCommands.Add(new PluginFunction("yy_restartdebugger", "RestartDebugger", 
				"Restart the Debugger if it's already open", "function"));
			
			// The manager is initialised before its events are subscribed to below, so the
			// handlers attach to a set-up manager.
			DebuggerManager.Initialise();
			
			// hook up event handlers
			InitialiseDebuggerManagerEvents();
			
			PreferencesManager.Register(typeof(DebuggerPreferences));
		}
		
		/// <summary>
		/// Hook up event handlers for the <see cref="DebuggerManager" />
		/// </summary>
		private static void InitialiseDebuggerManagerEvents()
		{
			// Hook up debugger start events 
			DebuggerManager.OnSessionStart.DoEveryTime(() =>
			{
				IDE.Debugging = true;
			});

			// Only Connected and NotConnected change the flag; any other connection state leaves
			// IDE.Debugging as it was.
			DebuggerManager.OnConnectionChanged.DoEveryTime(_connection =>
			{
				switch (_connection)
				{
					case eConnectionState.Connected:
						IDE.Debugging = true; break;
					
					case eConnectionState.Disconnected:
						IDE.Debugging = false; break;
				}
			});


			// A stopped session clears the flag even if no disconnect event arrives.
			DebuggerManager.OnSessionStopped.DoEveryTime(() =>
			{
				IDE.Debugging = false;
			});
		}


		/// <summary>
		/// Close down
		/// </summary>
		public void Unload() { }
	}
}

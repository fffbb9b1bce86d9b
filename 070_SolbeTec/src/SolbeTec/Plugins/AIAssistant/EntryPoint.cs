/*
 * Plugin entry point. Initialise registers two commands bound to module types, calls
 * AIAssistantModule.PluginInitialised, and registers a developer-only global shortcut. Unload
 * calls AIAssistantModule.Unload and unregisters the shortcut.
 */
using System.Collections.Generic;
using SolbeTec.Core.Utils;
using CorePlugins;
using CorePlugins.Attributes;
using SolbeTec.GUI;
using SolbeTec.Resources;
using SolbeTec.User;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Plugins.AIAssistant.Hotkeys;

namespace SolbeTec.Plugins.AIAssistant
{
	public sealed class EntryPoint : IPlugin
	{
		Shortcut? OpenShortcut { get; set; }

      public void Initialise(out List<PluginFunction> pluginCommands)
      {
			pluginCommands = new List<PluginFunction>();
			pluginCommands.Add( new PluginFunction( "yy_open_ai_assistant", "open_ai_assistant", "Opens ai assistant", "create", typeof(AIAssistantModule) ) );
			pluginCommands.Add( new PluginFunction( "open_aiasst_welcome_module", "ide_loaded", "Open the ai assistant welcome module", "create", typeof(AIAsstWelcomeModule) ) );

			AIAssistantModule.PluginInitialised();
		  
			// The shortcut executes the same command id registered above, so the hotkey and the
			// command share one opening path.
			OpenShortcut = new GlobalShortcut( HotkeyNames.Open, () => Command.execute( "yy_open_ai_assistant" ) );
			OpenShortcut.IsDeveloperOnly = true;
			KeyboardShortcutManager.RegisterShortcut( OpenShortcut );
      }
      
      #region IPlugin Interface

		public string Name { get { return "AIAssistant"; } }

		public string? FeatureFlag { get { return null; } }
      
      #endregion

      public void Unload()
      {
			AIAssistantModule.Unload();

			if ( OpenShortcut != null )
			{
				KeyboardShortcutManager.UnregisterShortcut( OpenShortcut );
				// Clearing the reference makes a repeated Unload skip unregistering.
				OpenShortcut = null;
			}
      }
	}
}

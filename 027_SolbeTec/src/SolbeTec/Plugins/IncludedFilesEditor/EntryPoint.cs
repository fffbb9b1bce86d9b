using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using CorePlugins;
using CorePlugins.Attributes;

using SolbeTec.KeyboardShortcuts;
using SolbeTec.Plugins.IncludedFilesEditor;

namespace SolbeTec.Plugins.IncludedFilesEditor
{
	public sealed class EntryPoint : IPlugin
	{
		#region Implementation of IPlugin
		public string Name { get; } = "IncludedFilesEditor";
		public string FeatureFlag { get; } = "";

		public void Initialise(out List<PluginFunction> pluginCommands)
		{
			pluginCommands = [];

			pluginCommands.Add(new PluginFunction(
				"open_included_file_properties",
				"open_included_files_editor",
				"Open the included files editor",
				"create", typeof(IncludedFilesModule)));

			// With no extra arguments this resolves to the params overload, so the shortcut runs
			// the "open_included_files_editor" command with an empty argument array.
			Plugin_CreateShortcut("Open Included Files", "open_included_files_editor");

			// hookup the IncludedFiles watcher thingy
			IncludedFilesWatcher.Initialise();
		}

		public void Unload()
		{
		}
		#endregion

		#region Hotkeys
		//------------------------------------------------------------------------------------------
		/// <summary>Creates a shortcut with the given name and the provided action.</summary>
		/// <param name="hotkeyName">The name to show in the IDE's list of hotkeys.</param>
		/// <param name="action">The action to perform when pressed.</param>
		/// <returns>The newly created shortcut.</returns>
		//------------------------------------------------------------------------------------------
		internal static Shortcut Plugin_CreateShortcut(string hotkeyName, System.Action action)
		{
			// The shortcut only becomes active once it is registered with the manager; the
			// returned instance is the one that was registered.
			var newShortcut = new GlobalShortcut(hotkeyName, action);
			KeyboardShortcutManager.RegisterShortcut(newShortcut);
			return newShortcut;
		}
		//------------------------------------------------------------------------------------------
		/// <summary>Creates a global shortcut with the provided function and arguments.</summary>
		/// <param name="hotkeyName">The name to show in the IDE's list of hotkeys.</param>
		/// <param name="function">The command to execute when pressed.</param>
		/// <param name="args">Input arguments for the function.</param>
		/// <returns>The newly created shortcut.</returns>
		//------------------------------------------------------------------------------------------
		internal static Shortcut Plugin_CreateShortcut(string hotkeyName, string function, params object[] args)
		{
			// Function name and arguments are captured now and passed to Command.execute each time
			// the key is pressed, so the command is resolved only at that point.
			var action = new System.Action(() =>
			{
				Command.execute(function, args);
			});
			return Plugin_CreateShortcut(hotkeyName, action);
		}
		#endregion
	}
}

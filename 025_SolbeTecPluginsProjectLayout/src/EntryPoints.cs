/*
 * Registers a plugin that creates the project layout module when "ide_loaded" fires. The module
 * offers commands to load, save and reset the project layout, and to show or close every window in
 * the current workspace area. Load and save first take a starting folder from a machine
 * preference, or from macro expansion if that is empty. They then show a file dialog filtered to
 * XML, whose success callback passes the chosen path to UserPrefs.ProjectLayout and whose failure
 * callback logs an error. Reset asks for confirmation before acting.
 */
using System;
using System.Collections.Generic;

using CorePlugins;
using CorePlugins.Attributes;

using Tuple = System.Tuple;

using SolbeTec.Core;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.FileAPI;

using Core.CoreOS.FileAPI;

using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Gadgets.Containers;


using SolbeTec.KeyboardShortcuts;

using SolbeTec.User;

namespace SolbeTec.Plugins.ProjectLayout {
	public sealed class EntryPoint : IPlugin {
		// Plugin registration and initialisation stuff
		public string Name {
			get { return "ProjectLayout"; }
		}

		public string FeatureFlag {
			get { return ""; }
		}
		
		/// <summary>
		/// Fills the out list with a single entry, which links the "ide_loaded" event to
		/// ProjectLayoutModule as its type.
		/// </summary>
		public void Initialise(out List<PluginFunction> pluginCommands) {
			pluginCommands = new List<PluginFunction>();
			PluginFunction createProjectLayoutManager = new PluginFunction("create_project_layout_manager", "ide_loaded", "Create the project layout management module", "create", typeof(ProjectLayoutModule));
			pluginCommands.Add(createProjectLayoutManager);
		}

		public void Unload() {

		}
	}


	// Main module that handles the main logic such as saving and loading.
	[Module("Project Layout Management UI", "Handles UI relating to managing the project layout")]
	public class ProjectLayoutModule : IProvideIDE, IDisposable, IShortcutContext  {
		/// <summary>
		/// Stays null until Initialise runs, so Package returns null before then.
		/// </summary>
		private ModulePackage ide;	

		public ModulePackage Package {
			get { return ide; }
		}

		public void Initialise(ModulePackage _ide) {
			ide = _ide;
		}

		[PluginFunction("load_project_layout", "", "Respond to the request to load a project layout", "command", null)]
		public void LoadLayoutDialog() {
			// The preference wins when set; the macro is used only when the preference is null or
			// empty.
			string projectLayoutsPath = PreferencesManager.Get<string>("machine.General Settings.Paths.IDE.MyProjectsFolder");
			if(string.IsNullOrEmpty(projectLayoutsPath)) {
				projectLayoutsPath = MacroExpansion.Expand("${my_projects_directory}");
			}
		
			IOpenFileDialog fileDialog = global::SolbeTec.FileAPI.FileSystem.OpenFileDialog();
			fileDialog.Filters.Add(new Tuple<string, string>(Language.GetString("FileFilters_ProjectLayout"), "*.xml"));
			fileDialog.InitialDirectory = projectLayoutsPath;
			// The success callback casts its first argument to string without a check; the failure
			// callback only writes to the log.
			fileDialog.ShowDialog(new FileOpCompleteCallback(
				(a, b) => {
					UserPrefs.ProjectLayout.LoadLayoutFile((string)a);
				}),
				(a, c, b) => {
					SolbeTec.Core.Utils.Log.WriteLine( eLog.Error, "No Filename selected for 'Project Layout Load'" );
				}
			);	
		}

		[PluginFunction("save_project_layout", "", "Respond to the request to save a project layout", "command", null)]
		public void SaveLayoutDialog() {
			string projectLayoutsPath = PreferencesManager.Get<string>("machine.General Settings.Paths.IDE.MyProjectsFolder");
			if(string.IsNullOrEmpty(projectLayoutsPath)) {
				projectLayoutsPath = MacroExpansion.Expand("${my_projects_directory}");
			}

			ISaveFileDialog fileDialog = global::SolbeTec.FileAPI.FileSystem.SaveFileDialog();
			fileDialog.Filters.Add(new Tuple<string, string>(Language.GetString("FileFilters_ProjectLayout"), "*.xml"));
			fileDialog.InitialDirectory = projectLayoutsPath;
			// Cleared so the dialog opens with no suggested file name.
			fileDialog.FileName = null;
			fileDialog.ShowDialog(
				(_a, _b) => {
					// A null or empty path is skipped, so SaveAtPath is only reached with a
					// non-empty path.
					if(!string.IsNullOrEmpty((string)_a)) {
                        UserPrefs.ProjectLayout.SaveAtPath((string)_a);
					}
				},
				(_a, _c, _b) => {
					SolbeTec.Core.Utils.Log.WriteLine( eLog.Error, "No selection for 'Save As...'" );
				}
			);
		}


		[PluginFunction("reset_project_layout", "", "Respond to the request to reset the project layout", "command", null)]
		public void ResetProjectLayout() {
			// Only a Yes result does anything; any other result leaves the layout as it is.
			ConfirmDialog.ShowDialog("YesNoDialog", new ConfirmDialog.ConfirmDialogResult( 
				(ConfirmDialog.eResult _result) => {
					if(_result == ConfirmDialog.eResult.Yes) {
						// The close_project_layout command runs first, and ResetLayout is called
						// only after it, both within the Yes branch.
						Command.execute("close_project_layout");
						
						UserPrefs.ProjectLayout.ResetLayout();
					}
				}
			), 
			"Dialog_ResetLayout", "Dialog_ResetLayout_Title", "cloud.General Settings.Confirm Dialogs.ResetProjectLayout");
		}

		[PluginFunction("bar_windows_show_all", "", "Respond to the request to reset the project layout", "command", null)]
		public void ShowAllWindows() {
			CurrentWorkspaceArea().ShowAllWindows();		
		}

		[PluginFunction("bar_windows_close_all", "", "Respond to the request to reset the project layout", "command", null)]
		public void HideAllWindows() {
			CurrentWorkspaceArea().CloseAllWindows();
		}

		/// <summary>
		/// Both window commands look up the current area on every call rather than storing it, so
		/// they act on whichever area is current at that moment.
		/// </summary>
		private WorkspaceArea CurrentWorkspaceArea() {
			return WindowManager.GetCurrentWorkspaceArea();
		}
		
		#region IDisposable
		public void Dispose() {
			Dispose(true);
			// Stops the finalizer from running again once Dispose has been called.
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing) {
			// The flag is the only state here, so any number of calls, disposing or not, leave it
			// true.
			if(!disposed) {
				disposed = true;
			}
		}

		~ProjectLayoutModule() {
			// Passes false because this runs from the finalizer rather than from an explicit
			// Dispose call.
			Dispose(false);
		}

		private bool disposed;
		#endregion
	}

}

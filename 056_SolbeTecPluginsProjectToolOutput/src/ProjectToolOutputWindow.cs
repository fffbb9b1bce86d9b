/*
 * Provides a dockable output panel for the ProjectTool output stream, built on OutputWindowBase.
 * Initialise sets up the window through Init and deactivates the module if that fails. Otherwise
 * it loads the text-style preferences, builds the text editor panel and, on the first run only,
 * captures the panel's document into the static ProjectToolDoc so the static GetText can read it
 * without an instance. The preference and skin-reload handlers re-apply the text style to the
 * panel's document, and Shutdown unhooks them and clears the shared window reference.
 * InitialisePreferences registers the settings type that Initialise later reads.
 */
using System;
using System.Collections.Generic;
using CorePlugins.Attributes;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Gadgets.TextEditor;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Plugins.OutputWindow;
using SolbeTec.TextEditor;
using SolbeTec.TextEditor.Preferences;
using static SolbeTec.User.UserPrefs;
using FendaRen;


namespace SolbeTec.Plugins.ProjectToolOutputWindow
{
	[Module("ProjectTool Output Window", "")]
	public class ProjectToolOutputWindow : OutputWindowBase, IProvideIDE, IDisposable, IShortcutContext
	{        
		#region Private Statics
		/// <summary>
		/// Shared by all instances. Init receives it by ref so it can set the window, and Shutdown
		/// resets it to null.
		/// </summary>
		private static Window ms_window = null;
		#endregion

		#region Public Statics
		/// <summary>
		/// Set once, while still null, from the first panel created. Shutdown does not clear it, so
		/// GetText keeps returning the text of the last captured document.
		/// </summary>
		public static Document ProjectToolDoc = null;
		public static DocumentView ProjectToolDocView = null;
        #endregion

        /// <summary>
        /// Holds defaults until Initialise, or a matching preference change, replaces it with the
        /// registered values.
        /// </summary>
        private static OutputWindowSettings Settings = new OutputWindowSettings();
		/// <summary>
		/// Preference key prefix. OnPreferencesChanged matches it by substring, so any changed key
		/// containing it triggers a refresh.
		/// </summary>
		private const string TextSettingsPref = "cloud.General Settings.Output Windows.Project Tool";

        public static void InitialisePreferences()
        {
            PreferencesManager.Register(typeof(OutputWindowSettings));
        }

        public void Initialise(ModulePackage _ide)
        {
            // If Init returns false, the module deactivates itself and none of the handlers below
            // are registered.
            if (!Init(_ide, eOutputStream.ProjectTool, ref ms_window, "OutputPanel_ProjectTool"))
            {
                PluginManager.ResourceEditorManager.DeactivateModule(this.GetType(), this);
                return;
            }

            Settings = PreferencesManager.Get<OutputWindowSettings>();
            PreferencesManager.OnChange.DoEveryTime(OnPreferencesChanged);

            ms_window.LocaliseTitle = "OutputPanel_ProjectTool";

            // ProjectToolDoc is null on the first run, and the document the panel ends up with is
            // captured just below.
            CreateTextEditorPanel(ms_window, Settings.TextSettings, ProjectToolDoc);

            Settings = PreferencesManager.Get<OutputWindowSettings>();
			var outputPanel = ms_window.FindGadget<TextEditorPanel>("output_panel");
			// Capture only while ProjectToolDoc is null, so later instances keep the first
			// document and view instead of replacing them.
			if (outputPanel != null && outputPanel.DocumentView != null && ProjectToolDoc == null)
			{
				ProjectToolDoc = outputPanel.DocumentView.GetDocument();
				ProjectToolDocView = TextEditorManager.TheCodeEditor.AddDocumentView(ProjectToolDoc, null);
			}

            ProjectLayout.RegisterForSave(ms_window, this, SaveLayout, "yy_popup_project_tool_output");
            Skin.OnSkinReload.DoEveryTime(OnSkinReload);
		}

		#region Events

		private void OnSkinReload()
		{
			// Re-applies the stored text style to the panel's document and marks the layout dirty
			// so the reloaded skin is drawn.
			Document doc = m_textPanel?.DocumentView.GetDocument();
			if (doc != null)
			{
                TextEditorManager.TheCodeEditor.UpdateDocumentSettings(doc, GetTextEditorSettings(Settings.TextSettings));
				m_textPanel.DirtyLayout();
			}
		}

        void OnPreferencesChanged(List<String> _changes)
        {
            foreach (String change in _changes)
            {
                // For example, a changed key "cloud.General Settings.Output Windows.Project
                // Tool.Font" matches. The loop then breaks, because one refresh re-reads every
                // setting.
                if (change.Contains(TextSettingsPref))
                {
                    Settings = PreferencesManager.Get<OutputWindowSettings>();
                    var outputPanel = ms_window.FindGadget<TextEditorPanel>("output_panel");
                    if (outputPanel != null && outputPanel.DocumentView != null)
                    {
                        Document doc = outputPanel.DocumentView.GetDocument();
                        if (doc != null)
                        {
                            TextEditorManager.TheCodeEditor.UpdateDocumentSettings(doc, GetTextEditorSettings(Settings.TextSettings));
                            outputPanel.DirtyLayout();
                        }
                    }
                    break;
                }
            }
        }

        #endregion //Events

        #region Exported Functions
        [PluginFunction("yy_popup_project_tool_output", "popup_project_tool_output", "Popup the Project Tool output", "command", null)]
        public void Popup()
        {
            m_ide.WindowManager.SetFocus(ms_window, true, false, false);
            m_ide.WindowManager.PanToGadget(ms_window);

            TextEditorPanel textPanel = ms_window.FindGadget<TextEditorPanel>("output_panel");
            if (textPanel != null)
            {
				// Deferred to the next post-render callback and run only once, so the cursor moves
				// to the end after the panel has been laid out.
				textPanel.OnPostRender.DoOnce((deltatime, contentArea) =>
				{
					textPanel.DocumentView.SetCursorToEnd();
				});
            }
        }

        #endregion //Exported Functions

        #region Dynamic - Shared With Other Output Windows

        public static string GetText()
        {
            // Returns null if no panel has captured a document yet.
            return ProjectToolDoc?.GetText();
        }

        #endregion //Dynamic - Shared With Other Output Windows

        class OutputWindowSettings
        {
			[Prefs(TextSettingsPref, "Project Tool Output Window Text Style", "ProjectToolTextSettings", ePrefType.TextStyle, new object[] {} )]
			public TextStyle TextSettings { get; set; }

			public OutputWindowSettings()
            {
				TextSettings = new TextStyle(CodeEditorColours.DefaultOutputColour, CodeEditorColours.UseDefaultFont, CodeEditorColours.UseDefaultStyle, CodeEditorColours.UseDefaultSize, CodeEditorColours.UseDefaultAA);
			}
		}
        
        /// <summary>
        /// Resetting the static window lets a later Init start from null rather than from a
        /// shut-down window.
        /// </summary>
        protected override void Shutdown()
		{
            base.Shutdown();
            ms_window = null;

			PreferencesManager.OnChange.Remove(OnPreferencesChanged);
			PluginManager.ResourceEditorManager.DeactivateModule(this.GetType(), this);
			Skin.OnSkinReload.Remove(OnSkinReload);
		}

        #region IDisposable Support
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only records that disposal happened; no resources are released here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                disposed = true;
            }
        }
        ~ProjectToolOutputWindow()
        {
            Dispose(false);
        }
        #endregion

    }
}

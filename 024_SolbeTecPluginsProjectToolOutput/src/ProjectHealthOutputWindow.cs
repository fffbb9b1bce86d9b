/*
 * Shows the ProjectHealth output stream in a text editor panel inside a window built on
 * OutputWindowBase, styled by a registered text style preference. Static fields hold the window,
 * the document and its view. Initialise captures the panel's document once and passes it back to
 * CreateTextEditorPanel on later initialisations. ClearOnOpen, set by the plugin's project-load
 * handler, makes Initialise clear the output once. Preference-change and skin-reload handlers
 * reapply the text style, and Shutdown unsubscribes both and deactivates the module.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CorePlugins.Attributes;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Gadgets.TextEditor;
using SolbeTec.GUI.Layout;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Plugins.OutputWindow;
using SolbeTec.Resources;
using SolbeTec.TextEditor;
using SolbeTec.TextEditor.Preferences;
using static SolbeTec.User.UserPrefs;
using FendaRen;

namespace SolbeTec.Plugins.ProjectToolOutputWindow
{
    [Module("Project Health Output Window", "")]
    public class ProjectHealthOutputWindow : OutputWindowBase, IProvideIDE, IDisposable, IShortcutContext
    {
        /// <summary>
        /// Static, so the captured document outlives any single window instance; it is assigned
        /// only while still null.
        /// </summary>
        public static Document ProjectHealthDoc = null;
        public static DocumentView ProjectHealthDocView = null;
        internal static bool ClearOnOpen = false;

        private static OutputWindowSettings Settings = new OutputWindowSettings();

        private static Window ms_window;

        /// <summary>
        /// OnPreferencesChanged matches changed keys against this string with Contains, so it must
        /// stay a prefix of the category in the Prefs attribute on TextSettings.
        /// </summary>
        private const string TextSettingsPref = "cloud.General Settings.Output Windows.Project Health";

        private class OutputWindowSettings
        {
            [Prefs("cloud.General Settings.Output Windows.Project Health", "Project Health Output Window Text Style", "ProjectHealthTextSettings", ePrefType.TextStyle, new object[] { })]
            public TextStyle TextSettings { get; set; }

            public OutputWindowSettings()
            {
                // Defaults used until PreferencesManager.Get returns the stored settings.
                TextSettings = new TextStyle(CodeEditorColours.DefaultOutputColour, CodeEditorColours.UseDefaultFont, CodeEditorColours.UseDefaultStyle, CodeEditorColours.UseDefaultSize, CodeEditorColours.UseDefaultAA);
            }
        }

        public static void InitialisePreferences()
        {
            PreferencesManager.Register(typeof(OutputWindowSettings));

        }

        public void Initialise(ModulePackage _ide)
        {
            // If the base Init fails, the module deactivates itself and returns before any
            // subscription or layout registration below is made.
            if (!Init(_ide, eOutputStream.ProjectHealth, ref ms_window))
            {
                PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
                return;
            }

            // preferences
            Settings = PreferencesManager.Get<OutputWindowSettings>();
            PreferencesManager.OnChange.DoEveryTime(OnPreferencesChanged);

            ms_window.LocaliseTitle = "OutputPanel_ProjectHealth";

            CreateTextEditorPanel(ms_window, Settings.TextSettings, ProjectHealthDoc);

            Settings = PreferencesManager.Get<OutputWindowSettings>();
            TextEditorPanel textPanel = ms_window.FindGadget<TextEditorPanel>("output_panel", true);
            // Only the first initialisation with a live view captures the document; later ones
            // keep it, so earlier output stays unless ClearOnOpen is set.
            if ((textPanel != null) && (textPanel.DocumentView != null) && (ProjectHealthDoc == null))
            {
                ProjectHealthDoc = textPanel.DocumentView.GetDocument();
                ProjectHealthDocView = TextEditorManager.TheCodeEditor.AddDocumentView(ProjectHealthDoc);
            }


            // Clears once per project load; resetting the flag lets a later reopen in the same
            // project keep its text.
            if (ClearOnOpen)
            {
                ClearOutput();
                ClearOnOpen = false;
            }

            // Registered under the same command id that EntryPoint gives its PluginFunction.
            ProjectLayout.RegisterForSave(ms_window, this, SaveLayout, "yy_popup_project_health_output");

            Skin.OnSkinReload.DoEveryTime(OnSkinReload);
        }

        void OnSkinReload()
        {
            // Reapplies the stored text style to the current panel's document and dirties the
            // layout so the panel is laid out again.
            Document doc = m_textPanel?.DocumentView.GetDocument();
            if (doc != null)
            {
                TextEditorManager.TheCodeEditor.UpdateDocumentSettings(doc, GetTextEditorSettings(Settings.TextSettings));
                m_textPanel.DirtyLayout();
            }
        }

        void OnPreferencesChanged(List<string> _changes)
        {
            foreach (var item in _changes)
            {
                // Any changed key under the Project Health category matches; every path breaks
                // after the first match, so the style is applied at most once per batch of
                // changes.
                if (item.Contains(TextSettingsPref))
                {
                    Settings = PreferencesManager.Get<OutputWindowSettings>();
                    TextEditorPanel textPanel = ms_window.FindGadget<TextEditorPanel>("output_panel", true);
                    if (textPanel?.DocumentView == null)
                        break;

                    Document doc = textPanel.DocumentView.GetDocument();
                    if (doc == null)
                        break;

                    TextEditorManager.TheCodeEditor.UpdateDocumentSettings(doc, GetTextEditorSettings(Settings.TextSettings));
                    textPanel.DirtyLayout();
                    break;
                }
            }
        }

        [PluginFunction("yy_popup_project_health_output", "popup_project_health_output", "Popup the Project Health output", "command")]
        public void Popup()
        {
            m_ide.WindowManager.SetFocus(ms_window, true);

            m_ide.WindowManager.PanToGadget(ms_window);

            TextEditorPanel textPanel = ms_window.FindGadget<TextEditorPanel>("output_panel", true);

            // Deferred to the panel's next render and run only once, so the cursor moves to the
            // end of the output after the window is focused.
            textPanel?.OnPostRender.DoOnce((td, r) =>
            {
                textPanel.DocumentView.SetCursorToEnd();
            });
        }

        protected override void Shutdown()
        {
            base.Shutdown();

            // Init takes ms_window by ref, so nulling it here means the next Initialise does not
            // receive the closed window.
            ms_window = null;

            // preferences
            PreferencesManager.OnChange.Remove(OnPreferencesChanged);

            PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);

            Skin.OnSkinReload.Remove(OnSkinReload);

        }

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only records disposal; repeat calls from Dispose or the finalizer return at the check.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;

            disposed = true;
        }

        ~ProjectHealthOutputWindow()
        {
            Dispose(false);
        }
        #endregion
    }
}

/*
 * Hosts the default output stream in a single dockable window whose text style follows a user
 * preference. Initialise runs the base Init against the static ms_window, so a second open only
 * refocuses the live window and deactivates the new module. On success it loads the style, builds
 * the read-only editor panel and keeps the static OutputDoc, so later windows reuse the same
 * document and its text. Preference changes and skin reloads both rebuild the document settings
 * from Settings.TextSettings and relayout the panel. Shutdown runs when the window is destroyed;
 * it unsubscribes both handlers and deactivates the module.
 */
using System;
using System.Collections.Generic;
using CorePlugins;
using CorePlugins.Attributes;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Gadgets.TextEditor;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Resources;
using SolbeTec.TextEditor;
using SolbeTec.TextEditor.Preferences;
using static SolbeTec.User.UserPrefs;
using FendaRen;


namespace SolbeTec.Plugins.OutputWindow
{
    [Module("Default Output Window", "")]
    public class DefaultOutputWindow : OutputWindowBase, IProvideIDE, IDisposable, IShortcutContext
    {
        /// <summary>
        /// Preference-backed holder for the output text style; the constructor's defaults apply
        /// until PreferencesManager supplies stored values.
        /// </summary>
        private class OutputWindowSettings
        {
            [Prefs(cOUTPUT_SETTINGS_PREF, "Default Output Window Text Style", "OutputWindowTextSettings", ePrefType.TextStyle)]
            public TextStyle TextSettings { get; set; }

            public OutputWindowSettings()
            {
                TextSettings = new TextStyle(
                    CodeEditorColours.DefaultOutputColour,
                    CodeEditorColours.UseDefaultFont,
                    CodeEditorColours.UseDefaultStyle,
                    CodeEditorColours.UseDefaultSize,
                    CodeEditorColours.UseDefaultAA);
            }
        }

        /// <summary>
        /// Shared by every instance and passed by ref to Init, which uses it to detect an already
        /// open window and replaces it with the new one.
        /// </summary>
        private static Window ms_window;

        /// <summary>
        /// Starts with the defaults so code running before Initialise sees a valid style;
        /// Initialise and preference changes replace it.
        /// </summary>
        private static OutputWindowSettings Settings = new OutputWindowSettings();

        public static void InitialisePreferences()
        {
            PreferencesManager.Register(typeof(OutputWindowSettings));
        }

        public void Initialise(ModulePackage _ide)
        {
            if(!Init(_ide, eOutputStream.Default, ref ms_window, "OutputPanel_Title") || ms_window == null)
            {
                PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
                return;
            }

            Settings = PreferencesManager.Get<OutputWindowSettings>();
            PreferencesManager.OnChange.DoEveryTime(OnPreferenceChanged);

            ms_window.LocaliseTitle = "OutputPanel_Title";
            // Passing OutputDoc reuses the document from an earlier window, so its text survives
            // closing and reopening; on the first open it is null and a new document is created.
            CreateTextEditorPanel(ms_window, Settings.TextSettings, OutputDoc);

            TextEditorPanel panel = ms_window.FindGadget<TextEditorPanel>("output_panel");
            // Only on the first open: records the panel's new document in the static fields and
            // gives it an extra view.
            if(panel != null && panel.DocumentView != null && OutputDoc == null)
            {
                OutputDoc = panel.DocumentView.GetDocument();
                OutputDocView = TextEditorManager.TheCodeEditor.AddDocumentView(OutputDoc, null);
            }

            ProjectLayout.RegisterForSave(ms_window, this, SaveLayout, "open_output_panel");

            Skin.OnSkinReload.DoEveryTime(OnSkinReload);
        }

        /// <summary>
        /// Static so GetText and later instances reach the same document; Shutdown does not clear
        /// it.
        /// </summary>
        static public Document OutputDoc = null;
        static public DocumentView OutputDocView = null;

        void OnSkinReload()
        {
            Document document = m_textPanel?.DocumentView.GetDocument();
            if(document != null)
            {
                TextEditorManager.TheCodeEditor.UpdateDocumentSettings(document, GetTextEditorSettings(Settings.TextSettings));
                m_textPanel.DirtyLayout();
            }
        }

        void OnPreferenceChanged(List<string> _changes)
        {
            foreach(string s in _changes)
            {
                // Changed keys are matched by substring against the output style path. The loop
                // stops after the first match because one refresh applies the whole style; it also
                // stops if the panel or document is missing.
                if(s.Contains(cOUTPUT_SETTINGS_PREF))
                {
                    Settings = PreferencesManager.Get<OutputWindowSettings>();

                    TextEditorPanel panel = ms_window.FindGadget<TextEditorPanel>("output_panel");
                    if(panel == null || panel.DocumentView == null)
                        break;

                    Document document = panel.DocumentView.GetDocument();
                    if(document == null)
                        break;

                    TextEditorManager.TheCodeEditor.UpdateDocumentSettings(document, GetTextEditorSettings(Settings.TextSettings));
                    panel.DirtyLayout();
                    break;
                }
            }
        }

        [PluginFunction("yy_clear_default_output_panel", "clear_output_panel", "Clear the output window when a new compile starts", "command", null)]
        public void Clear()
        {
            TextEditorPanel panel = ms_window.FindGadget<TextEditorPanel>("output_panel");
            if(panel != null)
            {
                // Empties the whole document and moves the cursor to the end, so the auto-scroll
                // check in DisplayOutput sees the cursor at the end for new output.
                panel.DocumentView.GetDocument().SetText("");
                panel.DocumentView.SetCursorToEnd();
            }
        }

        [PluginFunction("yy_get_default_output_panel_text", "get_output_panel_text", "Get the default output panel text", "command", null)]
        public string GetText()
        {
            // Reads the static document, so it returns null when no window has been opened yet.
            return OutputDoc?.GetText();
        }

        protected override void Shutdown()
        {
            base.Shutdown();

            // Dropping the reference to a destroyed window lets the next Initialise build a new
            // one instead of refocusing the old one.
            if(ms_window.Destroyed)
                ms_window = null;

            PreferencesManager.OnChange.Remove(OnPreferenceChanged);
            Skin.OnSkinReload.Remove(OnSkinReload);

            PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
        }

        private const string cOUTPUT_SETTINGS_PREF = "cloud.General Settings.Output Windows.Output";

        #region IDISPOSEABLE

        /// <summary>
        /// Disposes the managed and unmanaged resources used by the output window. The override methods are able to dispose of unmanaged resources if any are used.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes all managed and unmanaged resources used by the output window.
        /// </summary>
        /// <param name="disposing"> Specifies whether to dispose managed objects </param>
        protected virtual void Dispose(bool disposing)
        {
            // Only records that disposal happened; the flag is declared in the base class.
            if(!disposed)
            {
                disposed = true;
            }
        }

        ~DefaultOutputWindow()
        {
            Dispose(false);
        }

        #endregion
    }
}

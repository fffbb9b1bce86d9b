/*
 * Runs the dockable panel that shows the source control output stream. Its text style preference
 * is registered at plugin load, before any window exists. Initialise builds the window through the
 * base Init, then loads the stored settings and fills the panel with the localised default text.
 * It also subscribes to preference, language and skin events, which Shutdown unsubscribes. The
 * window is held in a static field, so every instance shares it.
 */
using System;
using System.Collections.Generic;

using SolbeTec.GUI.Gadgets;
using CorePlugins.Attributes;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.TextEditor;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.Core.Utils;
using static SolbeTec.User.UserPrefs;
using SolbeTec.User;
using SolbeTec.GUI.Gadgets.TextEditor;
using FendaRen;
using SolbeTec.Core.Utils.SourceControl;
using SolbeTec.Plugins.OutputWindow;
using SolbeTec.GUI;

using SolbeTec.TextEditor.Preferences;

namespace SolbeTec.Plugins.SourceControlOutputWindow
{
    /// <summary>
    /// Module that holds the commands for opening and configuring the source control output window
    /// </summary>
    [Module("Source Control Output Window", "")]
    class SourceControlOutputWindow : OutputWindowBase, IProvideIDE, IDisposable, IShortcutContext
    {
        /// <summary>
        /// Shared by all instances; Init fills it through its ref parameter and Shutdown sets it
        /// back to null.
        /// </summary>
        private static Window ms_window = null;

        private const string TextSettingsPref = "cloud.General Settings.Output Windows.Source Control";

        /// <summary>
        /// Holds constructor defaults until Initialise replaces it with the stored preferences.
        /// </summary>
        private static OutputWindowSettings Settings = new OutputWindowSettings();

        private class OutputWindowSettings
        {
            [Prefs(TextSettingsPref, "Source Control Output Window Text Style", "SourceControlTextSettings", ePrefType.TextStyle)]
            public TextStyle TextSettings { get; set; }

            public OutputWindowSettings()
            {
                TextSettings = new TextStyle(CodeEditorColours.UseDefaultColour, CodeEditorColours.UseDefaultFont, CodeEditorColours.UseDefaultStyle, CodeEditorColours.UseDefaultSize, CodeEditorColours.UseDefaultAA);
            }
        }

        /// <summary>
        /// Called from EntryPoint.Initialise at plugin load, so the text style preference is
        /// registered even if this panel is never opened.
        /// </summary>
        public static void InitialisePreferences()
        {
            PreferencesManager.Register(typeof(OutputWindowSettings));
        }

        public void Initialise(ModulePackage _ide)
        {
            // On failure the module deactivates itself and returns before any handler is
            // subscribed, so there is nothing to unhook.
            bool success = Init(_ide, eOutputStream.YYC_SOURCE_CONTROL, ref ms_window, "OutputPanel_SourceControl");
            if (!success)
            {
                PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
                return;
            }

            // this can change now
            Settings = PreferencesManager.Get<OutputWindowSettings>();
            // Every handler subscribed here and below is removed in Shutdown; any new subscription
            // needs a matching removal there.
            PreferencesManager.OnChange.DoEveryTime(OnPreferencesChanged);

            // Add some controls :)
            ms_window.LocaliseTitle = "OutputPanel_SourceControl";
            CreateTextEditorPanel(ms_window, Settings.TextSettings);

            // A line break is appended after the default text; Language_Updated depends on the
            // resulting line count.
            m_textPanel.DocumentView.GetDocument().SetText(Language.GetString(SourceControl.DEFAULT_OUTPUT_TEXT) + "\r\n");

            Language.OnLanguageUpdated.DoEveryTime(Language_Updated);

            UserPrefs.ProjectLayout.RegisterForSave(ms_window, this, SaveLayout, "open_sc_output_panel");

            Skin.OnSkinReload.DoEveryTime(OnSkinReload);
        }

        private void OnSkinReload()
        {
            // The null-conditional covers a skin reload that arrives before the text panel has
            // been created.
            Document doc = m_textPanel?.DocumentView.GetDocument();
            if ((null != doc))
            {
                TextEditorManager.TheCodeEditor.UpdateDocumentSettings(doc, GetTextEditorSettings(Settings.TextSettings));
                m_textPanel.DirtyLayout();
            }
        }

        private void OnPreferencesChanged(List<string> _changes)
        {
            foreach (string change in _changes)
            {
                // Only the first matching change is handled, because one refresh applies the whole
                // text style; each break leaves the loop.
                if (change.Contains(TextSettingsPref))
                {
                    Settings = PreferencesManager.Get<OutputWindowSettings>();
                    // The panel is found by name in the shared window, and the method exits
                    // quietly if it or its document is missing.
                    TextEditorPanel textPanel = ms_window.FindGadget<TextEditorPanel>("output_panel", true);
                    if (null == textPanel || null == textPanel.DocumentView)
                        break;
                    
                    Document doc = textPanel.DocumentView.GetDocument();
                    if (null == doc)
                        break;

                    TextEditorManager.TheCodeEditor.UpdateDocumentSettings(doc, GetTextEditorSettings(Settings.TextSettings));
                    textPanel.DirtyLayout();
                    break;
                }
            }
        }

        [PluginFunction("yy_popup_source_control_output", "open_sc_output_panel", "Popup the source control output", "command")]
        public void Popup()
        {
			// The window gets focus first and is then panned into view.
			m_ide.WindowManager.SetFocus(ms_window, true, false, false);
            // May not already be visible
            m_ide.WindowManager.PanToGadget(ms_window);

            TextEditorPanel textPanel = ms_window.FindGadget<TextEditorPanel>("output_panel", true);
            if (null != textPanel)
                textPanel.OnPostRender.DoOnce((TimeSpan deltatime, rect area) => { textPanel.DocumentView.SetCursorToEnd(); });
        }

        private void Language_Updated()
        {
            Document doc = m_textPanel.DocumentView.GetDocument();
            // Two lines means the panel still holds only the default text plus its trailing line
            // break, so it is retranslated. Any further output changes the count and is left
            // untouched.
            if (2 == doc.GetLineCount())
            {
                doc.SetText(Language.GetString(SourceControl.DEFAULT_OUTPUT_TEXT) + "\r\n");
            }
        }

        protected override void Shutdown()
        {
            base.Shutdown();

            // The window reference is cleared along with the event handlers so that a later
            // Initialise starts fresh.
            ms_window = null;
            Language.OnLanguageUpdated.Remove(Language_Updated);
            PreferencesManager.OnChange.Remove(OnPreferencesChanged);
            PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
            Skin.OnSkinReload.Remove(OnSkinReload);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only records disposal; this class owns no resources of its own to release.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                disposed = true;
            }
        }

        /// <summary>
        /// The finalizer passes false because no managed state may be touched during finalisation.
        /// </summary>
        ~SourceControlOutputWindow()
        {
            Dispose(false);
        }
           
    }
}

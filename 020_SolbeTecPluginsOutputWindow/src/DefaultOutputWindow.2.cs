/*
 * Provides the IDE's default output panel as a plugin module that allows only one window at a
 * time, shared through the static ms_window. Initialise runs the base Init, which creates the
 * window and hooks console writes, then builds the text panel with the stored text style and
 * registers layout saving, preference and skin-reload handlers. When the text-style preference or
 * the skin changes, the panel's document settings are rebuilt and reapplied. Shutdown unhooks
 * those handlers, clears ms_window so a later Initialise can open a fresh window, and deactivates
 * the module.
 */
namespace SolbeTec.Plugins.OutputWindow
{
    using CorePlugins;
    using CorePlugins.Attributes;
    using System;
    using System.Collections.Generic;
    using System.Collections.Concurrent;
    using SolbeTec.Core.Utils;
    using SolbeTec.GUI;
    using SolbeTec.GUI.Gadgets;
    using SolbeTec.GUI.Gadgets.TextEditor;
    using SolbeTec.GUI.Layout;
    using SolbeTec.KeyboardShortcuts;
    using SolbeTec.Resources;
    using SolbeTec.TextEditor;
    using SolbeTec.User.UserPrefs;
    using SolbeTec.TextEditor.Preferences;
    using SolbeTec.Core.Utils.Preferences;
    using FendaRen;
    using FendaRen.Preferences;
    using static SolbeTec.Resources.ResourceManager;
    using static CorePlugins.PluginManager;

    [Module("Default Output Window", "")]
    class DefaultOutputWindow : OutputWindowBase, IProvideIDE, IDisposable, IShortcutContext
    {
        /// <summary>
        /// Holds the one registered preference, a TextStyle whose preference path equals
        /// TextSettingsPref, which OnPreferenceChanged matches against.
        /// </summary>
        class OutputWindowSettings
        {
            /// <summary>
            /// Expression-bodied, so each access builds a new TextStyle in which every field asks
            /// for the editor default.
            /// </summary>
            static TextStyle Default =>
                new TextStyle(CodeEditorColours.UseDefaultColour,
                CodeEditorColours.UseDefaultFont,
                CodeEditorColours.UseDefaultStyle,
                CodeEditorColours.UseDefaultSize,
                CodeEditorColours.UseDefaultAA
                );

            [Prefs("cloud.General Settings.Output Windows.Output", "Default Output Window Text Style", "OutputWindowTextSettings", ePrefType.TextStyle)] public TextStyle TextSettings { get; set; } = Default;
        }

        // A single instance of window used by the GADGET; only one is allowed at a time!
        private static Window ms_window;

        private const string TextSettingsPref = "cloud.General Settings.Output Windows.Output";
        /// <summary>
        /// Replaced with the registered values in Initialise and again whenever the text-style
        /// preference changes.
        /// </summary>
        static OutputWindowSettings Settings = new OutputWindowSettings();

        /// <summary>
        /// Called from the plugin entry point during plugin initialisation, so the settings type is
        /// registered before Initialise reads it.
        /// </summary>
        public static void InitialisePreferences()
        {
            PreferencesManager.Register(typeof(OutputWindowSettings));
        }

        public void Initialise(ModulePackage _ide)
        {
            // Init returns false when ms_window already exists (after focusing it) or the layout
            // yields no Window, so this extra instance removes itself instead of building a second
            // panel.
            if (!Init(_ide, eOutputStream.Default, ref ms_window, "OutputPanel_Title"))
            {
                PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
                return;
            }

            // Get settings
            Settings = PreferencesManager.Get<OutputWindowSettings>();
            // Subscribed only after Init succeeds; Shutdown removes this handler and the skin
            // handler below.
            PreferencesManager.OnChange.DoEveryTime(OnPreferenceChanged);

            ms_window.LocaliseTitle = @"OutputPanel_Title";

            // Create Update Panel
            CreateTextEditorPanel(ms_window, Settings.TextSettings);

            // Target IDE User Preferences
            UserPrefs.ProjectLayout.RegisterForSave(ms_window, this, SaveLayout, "open_output_panel");

            // Listen for skin reload
            Skin.OnSkinReload.DoEveryTime(OnSkinReload);
        }

        /// <summary>
        /// Rebuilds the document settings from the current text style and reapplies them, then
        /// marks the layout dirty so the panel is re-measured; does nothing before the panel or its
        /// document exists.
        /// </summary>
        private void OnSkinReload()
        {
            Document document = m_textPanel?.DocumentView.GetDocument();
            if (document != null)
            {
                TextEditorManager.TheCodeEditor.UpdateDocumentSettings(document, GetTextEditorSettings(Settings.TextSettings));
                m_textPanel.DirtyLayout();
            }
        }

        /// <summary>
        /// Any change key containing the preference path triggers one reload, and the loop stops
        /// after it, because a single reload picks up every changed field.
        /// </summary>
        private void OnPreferenceChanged(List<string> _changes)
        {
            foreach (string c in _changes)
            {
                if (c.Contains(TextSettingsPref))
                {
                    DefaultOutputWindow.Settings = PreferencesManager.Get<OutputWindowSettings>();

                    // Update output panel
                    var so = ms_window.FindGadget<TextEditorPanel>("output_panel", true);
                    // Looks the panel up by the "output_panel" layout ID set in
                    // CreateTextEditorPanel; a null result also fails this pattern and ends the
                    // loop.
                    if (so is not TextEditorPanel panel)
                        break;

                    if (panel.DocumentView is not DocumentView dv)
                        break;

                    var doc = dv.GetDocument();
                    if (doc is null)
                        break;

                    TextEditorManager.TheCodeEditor.UpdateDocumentSettings(doc, GetTextEditorSettings(Settings.TextSettings));
                    panel.DirtyLayout();

                    break;
                }
            }
        }

        /// <summary>
        /// Unlike the base ClearOutput, also moves the cursor to the end so new output keeps
        /// scrolling into view.
        /// </summary>
        [PluginFunction("yy_clear_default_output_panel", "clear_output_panel", "Clear the output window when a new compile starts", "command", pType = null)]
        public void Clear()
        {
            var panel = ms_window.FindGadget<TextEditorPanel>("output_panel", true);
            if (panel != null)
            {
                panel.DocumentView.GetDocument().SetText("");
                panel.DocumentView.SetCursorToEnd();
            }
        }

        [PluginFunction("yy_get_default_output_panel_text", "get_output_panel_text", "Get the default output panel text", "command", pType = null)]
        public string GetText()
        {
            return GetOutput();
        }

        /// <summary>
        /// Clearing ms_window here is what lets a later Initialise pass the single-window check in
        /// Init.
        /// </summary>
        protected override void Shutdown()
        {
            base.Shutdown();
            ms_window = null;
            PreferencesManager.OnChange.Remove(OnPreferenceChanged);
            Skin.OnSkinReload.Remove(OnSkinReload);
            PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only sets the base class's disposed flag; the window and handlers are released through
        /// Shutdown, not here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                disposed = true;
            }
        }

        ~DefaultOutputWindow()
        {
            Dispose(false);
        }
    }
}

using System;
using SolbeTec.Core.Utils.Preferences;

namespace SolbeTec.GUI
{
    // What a settings page (the Preferences dialog, a platform's options) holds its gadgets through (no file declares
    // these; written from their callers, the settings tree and the platform option pages).

    /// <summary>Coordinates the gadgets of a settings page as the page makes them (each with its preference).</summary>
    public interface ILayoutMediator
    {
        void Add(GUIBase gui, Preference pref);
        void InitializeGadgets();
    }
}

namespace SolbeTec.GUI.Gadgets.Settings
{
    /// <summary>A settings gadget that asks the user something before its value is saved (and may need a restart).</summary>
    public interface ISettingsGadgetConfirmation
    {
        public enum UIResult
        {
            Accept,
            Decline,
        }

        public enum RestartMode
        {
            None,
            RestartGM,
        }

        bool DoYouNeedToRunUI();

        void RunUI(Window _parent, Action<UIResult, RestartMode> _onDone);

        void SaveAdditionalSettings();
    }
}

namespace SolbeTec.GUI.Gadgets.Settings
{
    /// <summary>
    /// The Preferences dialog's DPI override page (its gadget: no file holds it; written from the dialog, its caller):
    /// while a page's defaults are restored, the page does not ask for the restart a changed DPI scale needs.
    /// </summary>
    public static class DPIOverrideGadget
    {
        public static bool restoringDefault;
    }

    /// <summary>
    /// A settings gadget of a text style (its colours, picked with a colour button): the text style kinds, and a text
    /// style whose preference names another kind (028's compile errors none: boolean; 036's breakpoints font).
    /// </summary>
    [SettingsGadget(ePrefType.TextStyle)]
    [SettingsGadget(ePrefType.text_style)]
    [SettingsGadget(ePrefType.boolean, typeof(SolbeTec.TextEditor.Preferences.TextStyle))]
    [SettingsGadget(ePrefType.font, typeof(SolbeTec.TextEditor.Preferences.TextStyle))]
    public class TextStyleGadget : StackPanel, ISettingsGadget
    {
        public ColourSelectButton ColourSelectButton { get; } = new ColourSelectButton();

        private SolbeTec.TextEditor.Preferences.TextStyle m_style;
        private SolbeTec.Core.Utils.WeakEventStruct<InputValueChanged> m_onValueChanged = new();
        private SolbeTec.Core.Utils.WeakEventStruct<InputValueChanged> m_onForceSave = new();
        public ref SolbeTec.Core.Utils.WeakEventStruct<InputValueChanged> OnValueChanged => ref m_onValueChanged;
        public ref SolbeTec.Core.Utils.WeakEventStruct<InputValueChanged> OnForceSave => ref m_onForceSave;

        public TextStyleGadget()
        {
            AddChildGadget(ColourSelectButton);
            ColourSelectButton.OnValueChanged.DoEveryTime(_colour => m_onValueChanged.Throw(_colour));
        }

        public void Initialise(Preference _pref, SolbeTec.Resources.GMOptionsBase _optionsResourceID)
        {
            ColourSelectButton.LocalisedLabel = _pref.Attributes.localised_description;
            UpdateValue(_pref);
        }

        public void UpdateValue(Preference _pref)
        {
            m_style = _pref.value as SolbeTec.TextEditor.Preferences.TextStyle ?? new SolbeTec.TextEditor.Preferences.TextStyle();
            ColourSelectButton.SelectedColour = m_style.colour;
        }

        /// <summary>The style with the colour picked (its font as it was).</summary>
        public object GetSettings() => new SolbeTec.TextEditor.Preferences.TextStyle(ColourSelectButton.SelectedColour, m_style.name, m_style.style, m_style.size, m_style.aa);
    }
}

namespace SolbeTec.GUI
{
    /// <summary>
    /// The user's DPI scale for the IDE's desktops, kept in dpi_override.json in the user folder ({"enabled", "value"}
    /// in percent; no file declares the class, written from its callers).
    /// </summary>
    public class DPIOverrideFile
    {
        public bool enabled { get; set; }
        public int value { get; set; } = 100;

        public static string StandardPath => System.IO.Path.Combine(IDE.UserFolder ?? Core.Utils.MacroExpansion.Expand("${user_directory}"), "dpi_override.json");

        /// <summary>The scale kept in the file (not enabled when the file is missing or unreadable).</summary>
        public static DPIOverrideFile LoadFrom(string _path)
        {
            try
            {
                return System.Text.Json.JsonSerializer.Deserialize<DPIOverrideFile>(System.IO.File.ReadAllText(_path)) ?? new DPIOverrideFile();
            }
            catch (Exception e) when (e is System.IO.IOException || e is System.Text.Json.JsonException || e is UnauthorizedAccessException)
            {
                return new DPIOverrideFile();
            }
        }
    }
}

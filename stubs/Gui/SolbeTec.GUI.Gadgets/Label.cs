// Stands in for the GUI toolkit's label (SolbeTec.GUI.Gadgets.Label): a caption, given as text or as a
// localisation key (looked up in Language when shown).
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets
{
    public class Label : GUIBase
    {
        public string Caption { get; set; }
        public string LocalisationCaption { get; set; }
        /// <summary>What fills the places of the localised caption.</summary>
        public string[] LocalisationArguments { get; set; }
        public SolbeTec.Graphics.FontTTF Font { get; set; } = new SolbeTec.Graphics.FontTTF("default", 16);

        public Label()
        {
        }

        public Label(string _name) : base(_name)
        {
        }

        public override string DisplayText => LocalisationCaption != null ? Language.GetString(LocalisationCaption, LocalisationArguments ?? Array.Empty<object>()) : Caption;

        /// <summary>The text the label sizes itself to (what it shows).</summary>
        public string GetAutoSizeMeasureString() => DisplayText ?? string.Empty;

        /// <summary>The size the text would take in the label's font (headless: a fixed width per character).</summary>
        public void MeasureString(string _text, out float _width, out float _height)
        {
            _width = (_text?.Length ?? 0) * Font.Size / 2;
            _height = Font.FontHeight;
        }
    }
}

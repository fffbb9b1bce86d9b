// Stands in for the GUI toolkit's label (SolbeTec.GUI.Gadgets.Label): a caption, given as text or as a
// localisation key (looked up in Language when shown).
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets
{
    public class Label : GUIBase
    {
        public string Caption { get; set; }
        public string LocalisationCaption { get; set; }
        public Colour ContentColour { get; set; }

        public Label()
        {
        }

        /// <summary>A label showing the text.</summary>
        public Label(string _caption)
        {
            Caption = _caption;
        }

        public string[] LocalisationArguments { get; set; }
        public bool AutoSize { get; set; }
        public bool AutoEllipsis { get; set; }
        public bool WordWrap { get; set; }
        public Colour BGColour { get; set; }
        public int FontSize { get; set; }
        public string FontStyleName { get; set; }
        public SolbeTec.Graphics.eFontAlign HAlignment { get; set; }
        public SolbeTec.Graphics.eFontAlign VAlignment { get; set; }

        public override string DisplayText => LocalisationCaption != null ? Language.GetString(LocalisationCaption, LocalisationArguments ?? Array.Empty<object>()) : Caption;
    }
}

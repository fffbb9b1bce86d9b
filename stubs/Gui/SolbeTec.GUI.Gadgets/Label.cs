// Stands in for the GUI toolkit's label (SolbeTec.GUI.Gadgets.Label): a caption, given as text or as a
// localisation key (looked up in Language when shown).
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets
{
    public class Label : GUIBase
    {
        public string Caption { get; set; }
        public string LocalisationCaption { get; set; }
        /// <summary>Fill the localised caption's places.</summary>
        public string[] LocalisationArguments { get; set; }

        public Label()
        {
        }

        /// <summary>A label showing the text.</summary>
        public Label(string _caption)
        {
            Caption = _caption;
        }

        public override string DisplayText => LocalisationCaption != null ? Language.GetString(LocalisationCaption, LocalisationArguments ?? Array.Empty<object>()) : Caption;
    }
}

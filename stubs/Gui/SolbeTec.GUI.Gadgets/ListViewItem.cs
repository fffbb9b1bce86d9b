// Stands in for the GUI toolkit's list-view item (SolbeTec.GUI.Gadgets.ListViewItem): an icon and a caption
// (text, or a localisation key); named after its caption, so the user's actions find it by that.
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets
{
    public class ListViewItem : GUIBase
    {
        public string Icon { get; }
        public string LocalisationCaption { get; }
        public string Caption { get; }

        public ListViewItem(string _icon, string _localisationCaption, string _caption = null)
            : base(_caption ?? _localisationCaption)
        {
            Icon = _icon;
            LocalisationCaption = _localisationCaption;
            Caption = _caption;
        }

        public override string DisplayText => Caption ?? Language.GetString(LocalisationCaption);
    }
}

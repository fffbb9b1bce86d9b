// Stands in for the GUI toolkit's list view item (SolbeTec.GUI.Gadgets.ListViewItem): an entry of a list view
// (an icon path or a resource to take the icon from, and its caption: text, or a localisation key); named after its
// caption, so the user's actions find it by that.
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets
{
    public class ListViewItem : GUIBase
    {
        /// <summary>The icon path, or the object (a resource) the icon is taken from.</summary>
        public object Icon { get; }
        public string LocalisationCaption { get; }
        public string Caption { get; }

        public ListViewItem(object _icon, string _localisationCaption, string _caption = null)
            : base(_caption ?? _localisationCaption)
        {
            Icon = _icon;
            LocalisationCaption = _localisationCaption;
            Caption = _caption;
        }

        public string Text => Caption ?? (LocalisationCaption != null ? Language.GetString(LocalisationCaption) : null);

        public override string DisplayText => Text;

        /// <summary>The colour of the row while the mouse is over it.</summary>
        public Colour HighlightColor { get; set; }
    }
}

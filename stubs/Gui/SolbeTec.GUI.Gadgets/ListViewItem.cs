// Stands in for the GUI toolkit's list view item (SolbeTec.GUI.Gadgets.ListViewItem): an entry of a list view
// (an icon path or a resource to take the icon from, and its text); entries below it are its children.
namespace SolbeTec.GUI.Gadgets
{
    public class ListViewItem : GUIBase
    {
        /// <summary>The icon path, or the object (a resource) the icon is taken from.</summary>
        public object Icon { get; }
        public string Text { get; }
        public object Tag { get; set; }

        public ListViewItem(object _icon, string _localisedText, string _text)
        {
            Icon = _icon;
            Text = _text ?? (_localisedText != null ? Core.Utils.Language.GetString(_localisedText) : null);
        }

        public override string DisplayText => Text;
    }
}

// Stands in for the GUI toolkit's tab item (SolbeTec.GUI.TabItem): a desktop tab as its tab control sees it.
namespace SolbeTec.GUI
{
    public class TabItem : DesktopTab
    {
        public string LocalisedLabel { get => LocalisationCaption; set => LocalisationCaption = value; }
        public TabControl TabControlGadget => TabControl.Desktop;
        public bool IgnoreLayoutSerialization { get; set; }
        public bool AllowEditTitle { get; set; }

        public TabItem(string _localisedName) : base(_localisedName)
        {
        }

        public void CloseTab() => TabControlGadget.CloseTab(this);
    }
}

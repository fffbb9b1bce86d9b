// Stands in for the GUI toolkit's menu bar and its entries (SolbeTec.GUI.Gadgets.MenuBar, MenuBarEntry).
namespace SolbeTec.GUI.Gadgets
{
    public class MenuBarEntry : GUIBase
    {
        public string LocalisedLabel { get; set; }
        public Func<ContextMenu> LazyMenu { get; set; }
        /// <summary>The menu the entry opens.</summary>
        public new ContextMenu ContextMenu { get; } = new ContextMenu();

        public MenuBarEntry()
        {
        }

        public MenuBarEntry(string _name) : base(_name)
        {
        }
    }

    public class MenuBar : GUIBase
    {
        public MenuBarEntry RetrieveBarEntry(string _name, bool _recursive) => FindGadget<MenuBarEntry>(_name, _recursive);

        public void AddEntry(MenuBarEntry _entry, int _index) => AddChildGadget(_entry, _index);
    }
}

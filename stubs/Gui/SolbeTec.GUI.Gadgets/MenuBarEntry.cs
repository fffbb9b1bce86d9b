// Stands in for the GUI toolkit's menu bar entry (SolbeTec.GUI.Gadgets.MenuBarEntry): a menu of the menu bar.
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

        public override string DisplayText => LocalisedLabel;
    }
}

// Stands in for the GUI toolkit's sub-menu entry (SolbeTec.GUI.Gadgets.SubMenuEntry): an entry that opens a menu
// of its own.
namespace SolbeTec.GUI.Gadgets
{
    public class SubMenuEntry : MenuEntry
    {
        public ContextMenu SubMenu { get; } = new ContextMenu();

        public SubMenuEntry()
        {
            AddGadget(SubMenu);
        }
    }
}

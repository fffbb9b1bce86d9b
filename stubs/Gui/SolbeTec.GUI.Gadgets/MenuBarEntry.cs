// Stands in for the GUI toolkit's menu bar entry (SolbeTec.GUI.Gadgets.MenuBarEntry): the menu it opens.
namespace SolbeTec.GUI.Gadgets
{
    public class MenuBarEntry : GUIBase
    {
        public ContextMenu ContextMenu { get; } = new ContextMenu();
    }
}

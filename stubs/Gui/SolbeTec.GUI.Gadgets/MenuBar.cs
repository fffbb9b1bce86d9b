// Stands in for the GUI toolkit's menu bar (SolbeTec.GUI.Gadgets.MenuBar): its entries are its children.
namespace SolbeTec.GUI.Gadgets
{
    public class MenuBar : GUIBase
    {
    }
}

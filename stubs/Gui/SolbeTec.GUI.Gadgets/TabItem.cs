// Stands in for the GUI toolkit's tab (SolbeTec.GUI.Gadgets.TabItem).
namespace SolbeTec.GUI.Gadgets
{
    public class TabItem : GUIBase
    {
    }
}

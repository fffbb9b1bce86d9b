// Stands in for the GUI toolkit's tab control (SolbeTec.GUI.Gadgets.TabControl).
namespace SolbeTec.GUI.Gadgets
{
    public class TabControl : GUIBase
    {
    }
}

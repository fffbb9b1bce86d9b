// Stands in for the GUI toolkit's menu bar entry (SolbeTec.GUI.Gadgets.MenuBarEntry).
namespace SolbeTec.GUI.Gadgets
{
    public class MenuBarEntry
    {
    }
}

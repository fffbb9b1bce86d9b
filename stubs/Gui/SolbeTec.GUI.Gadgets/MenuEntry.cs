// Stands in for the GUI toolkit's menu entry (SolbeTec.GUI.Gadgets.MenuEntry): a labelled entry of a menu;
// clicking it raises OnButtonClick.
namespace SolbeTec.GUI.Gadgets
{
    public class MenuEntry : Button
    {
    }
}

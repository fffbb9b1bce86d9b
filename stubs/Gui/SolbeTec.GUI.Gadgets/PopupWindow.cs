// Stands in for the GUI toolkit's popup window (SolbeTec.GUI.Gadgets.PopupWindow).
namespace SolbeTec.GUI.Gadgets
{
    public class PopupWindow : Window
    {
    }
}

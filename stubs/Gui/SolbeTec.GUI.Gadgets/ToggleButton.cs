// Stands in for the GUI toolkit's toggle button (SolbeTec.GUI.Gadgets.ToggleButton).
namespace SolbeTec.GUI.Gadgets
{
    public class ToggleButton : Button
    {
    }
}

// Stands in for the GUI toolkit's colour button (SolbeTec.GUI.Gadgets.ColourSelectButton).
namespace SolbeTec.GUI.Gadgets
{
    public class ColourSelectButton : Button
    {
    }
}

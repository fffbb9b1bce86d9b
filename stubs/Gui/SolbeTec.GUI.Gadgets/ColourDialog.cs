// Stands in for the GUI toolkit's colour picker window (SolbeTec.GUI.Gadgets.ColourDialog) that a colour button opens.
namespace SolbeTec.GUI.Gadgets
{
    public class ColourDialog : Window
    {
    }
}

// Stands in for the GUI toolkit's text box of several lines (SolbeTec.GUI.Gadgets.MultiLineTextBox).
namespace SolbeTec.GUI.Gadgets
{
    public class MultiLineTextBox : TextBox
    {
    }
}

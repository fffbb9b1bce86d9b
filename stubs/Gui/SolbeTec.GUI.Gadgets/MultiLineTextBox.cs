// Stands in for the GUI toolkit's multi-line text box (SolbeTec.GUI.Gadgets.MultiLineTextBox): a text box whose
// text has several lines.
namespace SolbeTec.GUI.Gadgets
{
    public class MultiLineTextBox : TextBox
    {
    }
}

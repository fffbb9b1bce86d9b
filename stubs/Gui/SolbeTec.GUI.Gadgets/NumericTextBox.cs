// Stands in for the GUI toolkit's numeric text box (SolbeTec.GUI.Gadgets.NumericTextBox): a text box for a number.
namespace SolbeTec.GUI.Gadgets
{
    public class NumericTextBox : TextBox
    {
    }
}

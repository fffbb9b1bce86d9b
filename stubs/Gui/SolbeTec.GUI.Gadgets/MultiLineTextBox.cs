// Stands in for the GUI toolkit's multi-line text box (SolbeTec.GUI.Gadgets.MultiLineTextBox).
namespace SolbeTec.GUI.Gadgets
{
    public class MultiLineTextBox : TextBox
    {
        public bool WrapText { get; set; }
    }
}

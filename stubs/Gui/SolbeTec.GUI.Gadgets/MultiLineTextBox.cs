// Stands in for the GUI toolkit's text box of several lines (SolbeTec.GUI.Gadgets.MultiLineTextBox).
namespace SolbeTec.GUI.Gadgets
{
    public class MultiLineTextBox : TextBox
    {
        public bool WrapText { get; set; }
        public bool WrapDefaultText { get; set; }
        /// <summary>The localisation key of the text shown while the box is empty.</summary>
        public string DefaultLocalisation { get; set; }
    }
}

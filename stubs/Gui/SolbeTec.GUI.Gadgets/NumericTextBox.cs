// Stands in for the GUI toolkit's number box (SolbeTec.GUI.Gadgets.NumericTextBox): a text box for a number.
namespace SolbeTec.GUI.Gadgets
{
    public class NumericTextBox : TextBox
    {
        /// <summary>The number in the box (0 when its text is none).</summary>
        public int Value
        {
            get => int.TryParse(Text, out int value) ? value : 0;
            set => Text = value.ToString();
        }
    }
}

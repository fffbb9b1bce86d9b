// Stands in for the GUI toolkit's password box (SolbeTec.GUI.Gadgets.PasswordTextBox): a text box that shows no text.
namespace SolbeTec.GUI.Gadgets
{
    public class PasswordTextBox : TextBox
    {
        public override string DisplayText => new string('*', Text.Length);
    }
}

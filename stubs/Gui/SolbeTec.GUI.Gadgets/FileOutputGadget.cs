// Stands in for the GUI toolkit's file output gadget (SolbeTec.GUI.Gadgets.FileOutputGadget): a text box
// holding the path to write (its save dialog is not opened headless: the user types the path).
namespace SolbeTec.GUI.Gadgets
{
    public class FileOutputGadget : TextBox
    {
        /// <summary>The filter the save dialog would offer: (localisation key, patterns).</summary>
        public Tuple<string, string> Filter { get; private set; }

        /// <summary>The gadget's text box (the gadget itself, headless).</summary>
        public TextBox TextBox => this;

        public void SetFilterType(string _localisedName, string _patterns) => Filter = Tuple.Create(_localisedName, _patterns);
    }
}

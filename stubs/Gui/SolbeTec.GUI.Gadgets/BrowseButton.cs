// Stands in for the GUI toolkit's browse button (SolbeTec.GUI.Gadgets.BrowseButton): a button sized to its label.
namespace SolbeTec.GUI.Gadgets
{
    public class BrowseButton : Button
    {
        public bool AutoWidth { get; set; }
    }
}

// Stands in for the GUI toolkit's toggle button (SolbeTec.GUI.Gadgets.ToggleButton): a button that shows
// whether it is pressed (the code that handles its click sets Pressed).
namespace SolbeTec.GUI.Gadgets
{
    public class ToggleButton : Button
    {
        public bool Pressed { get; set; }

        public override string DisplayText => (Pressed ? "[pressed] " : "") + base.DisplayText;
    }
}

// Stands in for the GUI toolkit's tool tip (SolbeTec.GUI.Gadgets.ToolTip): its caption, shown or not.
namespace SolbeTec.GUI.Gadgets
{
    public class ToolTip : GUIBase
    {
        public string Caption { get; set; }
        public bool ShowAnimation { get; set; } = true;
        public bool Shown { get; private set; }

        public override string DisplayText => Caption;

        public void ActivateToolTip() => Shown = true;

        public void DeactivateToolTip(bool _immediate) => Shown = false;
    }
}

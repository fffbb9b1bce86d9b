// Stands in for the GUI toolkit's dock states (SolbeTec.GUI.eDockState): a dock shown open, collapsed to its tabs, or
// hidden.
namespace SolbeTec.GUI
{
    public enum eDockState
    {
        Open,
        Collapsed,
        Invisible,
    }
}

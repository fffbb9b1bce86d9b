// Stands in for the GUI toolkit's dock states (SolbeTec.GUI.eDockState): a dock shown open, collapsed to its tabs,
// hidden, partly or wholly docked.
namespace SolbeTec.GUI
{
    public enum eDockState
    {
        Open,
        Collapsed,
        Invisible,
        Hidden,
        PartiallyDocked,
        Docked,
    }
}

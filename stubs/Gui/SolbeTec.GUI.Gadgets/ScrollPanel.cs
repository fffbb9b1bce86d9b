// Stands in for the GUI toolkit's scroll panel (SolbeTec.GUI.Gadgets.ScrollPanel): a container.
namespace SolbeTec.GUI.Gadgets
{
    public class ScrollPanel : GUIBase
    {
    }
}

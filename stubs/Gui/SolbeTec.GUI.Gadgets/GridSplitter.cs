// Stands in for the GUI toolkit's grid splitter (SolbeTec.GUI.Gadgets.GridSplitter).
namespace SolbeTec.GUI.Gadgets
{
    public class GridSplitter : GUIBase
    {
    }
}

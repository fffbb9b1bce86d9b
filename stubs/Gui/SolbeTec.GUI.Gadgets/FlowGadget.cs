// Stands in for the GUI toolkit's flow container (SolbeTec.GUI.Gadgets.FlowGadget).
namespace SolbeTec.GUI.Gadgets
{
    public class FlowGadget : GUIBase
    {
    }
}

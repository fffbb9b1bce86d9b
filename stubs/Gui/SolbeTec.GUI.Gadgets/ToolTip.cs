// Stands in for the GUI toolkit's tool tip (SolbeTec.GUI.Gadgets.ToolTip).
namespace SolbeTec.GUI.Gadgets
{
    public class ToolTip : GUIBase
    {
    }
}

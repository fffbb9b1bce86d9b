// Stands in for the GUI toolkit's flow container (SolbeTec.GUI.Gadgets.FlowGadget): children in a row; the user's
// Enter on it raises OnFlowInputAccept.
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets
{
    public class FlowGadget : GUIBase
    {
        public WeakEvent<EmptyCallback> OnFlowInputAccept { get; } = new WeakEvent<EmptyCallback>();

        public FlowGadget()
        {
        }

        public FlowGadget(string _name) : base(_name)
        {
        }
    }
}

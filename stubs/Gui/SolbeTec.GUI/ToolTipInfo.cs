// Stands in for the GUI toolkit's tool tip record of a gadget (SolbeTec.GUI.ToolTipInfo): which tool tip class the
// gadget shows and whether it is attached.
namespace SolbeTec.GUI
{
    public class ToolTipInfo
    {
        public Type ToolTipType { get; set; }
        public bool Attached { get; set; }
    }
}

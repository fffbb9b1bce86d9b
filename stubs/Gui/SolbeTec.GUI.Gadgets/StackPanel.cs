// Stands in for the GUI toolkit's stack panel (SolbeTec.GUI.Gadgets.StackPanel): a container that would stack its
// children (the order and sizing are kept, nothing is laid out).
namespace SolbeTec.GUI.Gadgets
{
    public enum eStackOrder
    {
        Horizontal,
        Vertical,
    }

    public enum eStackPanelResizeMode
    {
        None,
        SizeOrthogonal,
    }

    [Flags]
    public enum eStackFlags
    {
        None = 0,
        FitContentSizeAtParentOrthogonal = 1,
    }

    public class StackPanel : GUIBase
    {
        public eStackOrder StackOrder { get; set; }
        public eStackPanelResizeMode ResizeMode { get; set; }
        public eStackFlags StackFlags { get; set; }

        /// <summary>The gadgets stacked, in order.</summary>
        public IEnumerable<GUIBase> StackedGadgets => Gadgets;
    }
}

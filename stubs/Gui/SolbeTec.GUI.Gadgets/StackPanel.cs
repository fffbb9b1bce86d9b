// Stands in for the GUI toolkit's stack panel (SolbeTec.GUI.Gadgets.StackPanel): a container whose children are
// stacked in order.
namespace SolbeTec.GUI.Gadgets
{
    public enum eStackPanelResizeMode
    {
        None,
        Full,
    }

    public class StackPanel : GUIBase
    {
        public eStackPanelResizeMode ResizeMode { get; set; }

        public List<GUIBase> StackedGadgets => Gadgets;

        public StackPanel()
        {
        }

        public StackPanel(string _name, string _style) : base(_name)
        {
            StyleName = _style;
        }
    }
}

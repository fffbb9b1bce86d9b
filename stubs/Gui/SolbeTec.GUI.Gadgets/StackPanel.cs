// Stands in for the GUI toolkit's stack panel (SolbeTec.GUI.Gadgets.StackPanel): children stacked in order.
namespace SolbeTec.GUI.Gadgets
{
    public class StackPanel : GUIBase
    {
        public eStackOrder StackOrder { get; set; }
        public eStackFlags StackFlags { get; set; }
        public eStackPanelResizeMode ResizeMode { get; set; }

        public StackPanel()
        {
        }

        public StackPanel(string _name) : base(_name)
        {
        }

        public StackPanel(string _name, string _style) : base(_name)
        {
            StyleName = _style;
        }

        public List<GUIBase> StackedGadgets => Gadgets.ToList();

        public void RemoveStackedGadgets() => RemoveStackedGadgets(false);

        public void RemoveStackedGadgets(bool _destroy)
        {
            foreach (var gadget in Gadgets.ToList())
            {
                if (_destroy)
                    gadget.Destroy();
                else
                    RemoveGadget(gadget);
            }
        }
    }
}

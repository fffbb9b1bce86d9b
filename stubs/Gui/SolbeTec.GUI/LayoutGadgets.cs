// Stands in for what the GUI toolkit's CreateLayout hands back: the top gadgets of a layout. Callers take it as a list
// of IGadget or of GUIBase (both forms are in the code), so it converts to the latter.
namespace SolbeTec.GUI
{
    public class LayoutGadgets : List<IGadget>
    {
        public LayoutGadgets()
        {
        }

        public LayoutGadgets(IEnumerable<IGadget> _gadgets) : base(_gadgets)
        {
        }

        public static implicit operator List<GUIBase>(LayoutGadgets _gadgets) => _gadgets?.Cast<GUIBase>().ToList();
    }
}

// Stands in for the GUI toolkit's stack panel (SolbeTec.GUI.Gadgets.StackPanel): a container.
namespace SolbeTec.GUI.Gadgets
{
    public class StackPanel : GUIBase
    {
        /// <summary>The gadgets stacked in the panel, in order.</summary>
        public List<GUIBase> StackedGadgets => Gadgets.ToList();

        public void RemoveStackedGadgets(bool _destroy) => RemoveStackedGadgets();

        public void RemoveStackedGadgets()
        {
            foreach (var gadget in Gadgets.ToList())
                RemoveGadget(gadget);
        }
    }
}

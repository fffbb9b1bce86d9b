// Stands in for the GUI toolkit's layout state of a gadget (GUIBase.Layout): the scale it is drawn at.
namespace SolbeTec.GUI
{
    public class GadgetLayout
    {
        public float AbsoluteScale { get; set; } = 1.0f;
    }
}

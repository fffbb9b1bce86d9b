// Stands in for the GUI toolkit's gadget flags (SolbeTec.GUI.eGUIFlags): kept on the gadget.
namespace SolbeTec.GUI
{
    [Flags]
    public enum eGUIFlags
    {
        None = 0,
        TICKABLE = 1,
    }
}

// Stands in for the GUI toolkit's gadget state flags (SolbeTec.GUI.GadgetFlags), as GUIBase.SysFlags reports them.
namespace SolbeTec.GUI
{
    [Flags]
    public enum GadgetFlags
    {
        None = 0,
        /// <summary>The gadget takes the user's input.</summary>
        Enabled = 1,
    }
}

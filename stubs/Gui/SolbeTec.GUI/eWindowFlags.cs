// Stands in for the GUI toolkit's window flags (SolbeTec.GUI.eWindowFlags): kept on the window.
namespace SolbeTec.GUI
{
    [Flags]
    public enum eWindowFlags
    {
        None = 0,
        CLOSE_BOX = 1,
    }
}

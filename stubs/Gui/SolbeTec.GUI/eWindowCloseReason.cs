// Stands in for the GUI toolkit's window close reasons (SolbeTec.GUI.eWindowCloseReason).
namespace SolbeTec.GUI
{
    public enum eWindowCloseReason
    {
        UserClose,
        Forced,
        Code,
        OK,
    }
}

// Stands in for the GUI toolkit's reasons a window closes (SolbeTec.GUI.eWindowCloseReason).
namespace SolbeTec.GUI
{
    public enum eWindowCloseReason
    {
        None,
        /// <summary>The user closed it.</summary>
        UserAction,
        /// <summary>The code closed it.</summary>
        Code,
        /// <summary>Its desktop tab was closed.</summary>
        TabClosed,
    }
}

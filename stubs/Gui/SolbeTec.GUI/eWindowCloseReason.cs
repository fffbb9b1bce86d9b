// Stands in for the GUI toolkit's reasons a window closes (SolbeTec.GUI.eWindowCloseReason).
namespace SolbeTec.GUI
{
    public enum eWindowCloseReason
    {
        None,
        /// <summary>Closed by the code (not the user).</summary>
        Code,
        /// <summary>Closed as a cancel (the changes shown are dropped).</summary>
        eWindow_Cancel,
        UNKNOWN,
        OK,
        Cancel,
        UserAction,
        /// <summary>Closed whatever it holds (the project closing).</summary>
        Forced,
        CloseReasonForce = Forced,
        /// <summary>Closed at the system's request.</summary>
        SystemRequest,
        /// <summary>Closed as the tab holding it closed.</summary>
        TabClosed,
    }
}

// Stands in for the GUI toolkit's registration on a system event (SolbeTec.GUI.SystemWeakEventRegistration): the
// handler is added to the event while the registration lives.
namespace SolbeTec.GUI
{
    public delegate void PreProcessEvent();

    public class SystemWeakEventRegistration<T> where T : class
    {
    }
}

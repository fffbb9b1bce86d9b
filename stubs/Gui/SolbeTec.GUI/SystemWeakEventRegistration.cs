// Stands in for the GUI toolkit's registration on a system event (SolbeTec.GUI.SystemWeakEventRegistration): what
// adding a listener to an event returns; Remove takes the listener off the event again.
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI
{
    public class SystemWeakEventRegistration<T> where T : class
    {
        private readonly WeakEvent<T> m_event;
        private readonly T m_listener;

        public SystemWeakEventRegistration(WeakEvent<T> _event, T _listener)
        {
            m_event = _event;
            m_listener = _listener;
        }

        public void Remove() => m_event.Remove(m_listener);
    }
}

// Stands in for the GUI toolkit's registration on a system event (SolbeTec.GUI.SystemWeakEventRegistration): the
// handler is added to the event while the registration lives; Remove takes it off.
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI
{
    public delegate void PreProcessEvent(TimeSpan _delta);

    public delegate void ProcessEvent(TimeSpan _delta);

    public delegate void PostInputEvent();

    public class SystemWeakEventRegistration<T> where T : class
    {
        private readonly WeakEvent<T> m_event;
        private readonly T m_handler;

        public SystemWeakEventRegistration(WeakEvent<T> _event, T _handler)
        {
            m_event = _event;
            m_handler = _handler;
        }

        public void Remove() => m_event.Remove(m_handler);
    }

    /// <summary>A frame event of the window manager: adding a handler gives its registration.</summary>
    public class SystemWeakEvent<T> : WeakEvent<T> where T : class
    {
        public new SystemWeakEventRegistration<T> DoEveryTime(T _handler)
        {
            base.DoEveryTime(_handler);
            return new SystemWeakEventRegistration<T>(this, _handler);
        }
    }
}

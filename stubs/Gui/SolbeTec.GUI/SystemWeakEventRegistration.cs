// Stands in for the GUI toolkit's system events (SolbeTec.GUI.SystemWeakEvent, SystemWeakEventRegistration): a frame event
// whose DoEveryTime hands back a registration that removes the handler again.
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI
{
    /// <summary>The start of a frame: the time since the last one.</summary>
    public delegate void PreProcessEvent(TimeSpan _deltaTime);

    /// <summary>A frame: the time since the last one.</summary>
    public delegate void ProcessEvent(TimeSpan _deltaTime);

    /// <summary>After the frame's input was handled.</summary>
    public delegate void PostInputEvent();

    public class SystemWeakEvent<T> : WeakEvent<T> where T : class
    {
        public new SystemWeakEventRegistration<T> DoEveryTime(T _delegate)
        {
            base.DoEveryTime(_delegate);
            return new SystemWeakEventRegistration<T>(this, _delegate);
        }
    }

    public class SystemWeakEventRegistration<T> where T : class
    {
        private readonly WeakEvent<T> m_event;
        private readonly T m_delegate;

        public SystemWeakEventRegistration(WeakEvent<T> _event, T _delegate)
        {
            m_event = _event;
            m_delegate = _delegate;
        }

        public void Remove() => m_event.Remove(m_delegate);
    }
}

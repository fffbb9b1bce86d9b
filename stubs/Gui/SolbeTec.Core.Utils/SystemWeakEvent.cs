// Stands in for the GUI toolkit's system events (SolbeTec.Core.Utils.SystemWeakEvent): a WeakEvent whose
// DoEveryTime hands back a registration that removes the handler again.
namespace SolbeTec.Core.Utils
{
    public class SystemWeakEvent<TEvent> : WeakEvent<TEvent> where TEvent : class
    {
        public new SystemWeakEventRegistration<TEvent> DoEveryTime(TEvent _delegate)
        {
            base.DoEveryTime(_delegate);
            return new SystemWeakEventRegistration<TEvent>(this, _delegate);
        }
    }

    public sealed class SystemWeakEventRegistration<TEvent> where TEvent : class
    {
        private readonly WeakEvent<TEvent> m_event;
        private readonly TEvent m_delegate;

        public SystemWeakEventRegistration(WeakEvent<TEvent> _event, TEvent _delegate)
        {
            m_event = _event;
            m_delegate = _delegate;
        }

        public void Remove() => m_event.Remove(m_delegate);
    }
}

using System;

namespace SolbeTec.Core.Utils
{
    /// <summary>
    /// A WeakEvent held in a value (a static or instance field, or a ref to one): the event object is made by the
    /// constructor, or on first use for a default value. Same members as WeakEvent.
    /// </summary>
    public struct WeakEventStruct<TEvent> where TEvent : class
    {
        private WeakEvent<TEvent> m_event;

        public WeakEventStruct()
        {
            m_event = new WeakEvent<TEvent>();
        }

        private WeakEvent<TEvent> Event => m_event ??= new WeakEvent<TEvent>();

        public bool HasListeners => m_event != null && m_event.HasListeners;

        public void DoEveryTime(TEvent _delegate) => Event.DoEveryTime(_delegate);

        public void DoOnce(TEvent _delegate) => Event.DoOnce(_delegate);

        public void Remove(TEvent _delegate) => m_event?.Remove(_delegate);

        public void ClearListeners() => m_event?.ClearListeners();

        public object Throw(params object[] _args) => m_event?.Throw(_args);

        public object ThrowInterrupt(Func<object, bool> _interruptDecision, params object[] _args) => m_event?.ThrowInterrupt(_interruptDecision, _args);
    }
}
